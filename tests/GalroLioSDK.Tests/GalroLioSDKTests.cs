/*
 * Tests the static GalroLioSDK API against the galroliosdk native library and the UnityEngine
 * stubs. xUnit builds a new instance for each test. The constructor starts the game, runs a frame,
 * then attaches one handler per event, and each handler stores what it receives in fields. Dispose
 * detaches them again, because the events are static and would otherwise keep handlers from
 * earlier instances. A test makes an SDK call, runs a frame so the reply arrives, and then asserts
 * on the fields. Two exports of the native library, declared here, control whether payments
 * succeed and read back the last call it recorded.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;
using static GalroLio.GalroLioSDK;

namespace GalroLio.Tests
{
    /// <summary>
    /// Each job as a game calls it, on the stand-ins, with a frame run before a reply is checked.
    /// The handlers keep the last reply of each kind.
    /// </summary>
    public class GalroLioSDKTests : IDisposable
    {
        // The stand-in's own exports for the tests: payments made, and the line it printed last.
        [DllImport("galroliosdk")]
        private static extern void GalroLioStubSetPaid(bool paid);
        /// <summary>
        /// The ShareImage and ReportEvent tests expect this to be the method name followed by its
        /// arguments, separated by spaces.
        /// </summary>
        [DllImport("galroliosdk")]
        private static extern string GalroLioStubLastCall();

        /// <summary>
        /// Nullable so that a reply that never came stays null: Assert.True then fails on a missing
        /// reply as well as on false.
        /// </summary>
        private bool? mLoginSuccess, mPaySuccess, mQuitSuccess, mExitSuccess, mPermission;
        private GalroLioUser mLoginUser;
        private GalroLioPayRequest mPayRequest;
        private GalroLioErrorCode mPayErrorCode;
        private GalroLioSkuItem[] mSkuItems;
        private string[] mInvalidProductIds, mResumedIds;
        private string mPhone, mRedeemed, mRecord;

        /// <summary>
        /// This frame runs before the handlers subscribe, so any reply queued by game start is
        /// delivered here and does not fill the fields a test checks.
        /// </summary>
        public GalroLioSDKTests()
        {
            GalroLioOnGameStart();
            PlayerLoop.RunFrame();
            OnGalroLioLogin += OnLogin;
            OnGalroLioPay += OnPay;
            OnGalroLioQuit += OnQuit;
            OnGalroLioExit += OnExit;
            OnGalroLioPermission += OnPermission;
            OnGalroLioSkuRequest += OnSkuRequest;
            OnGalroLioPhoneLink += OnPhoneLink;
            OnGalroLioRedeem += OnRedeem;
            OnGalroLioOnPurchaseResumed += OnPurchaseResumed;
            OnGalroLioOnRecordResumed += OnRecordResumed;
        }

        public void Dispose()
        {
            OnGalroLioLogin -= OnLogin;
            OnGalroLioPay -= OnPay;
            OnGalroLioQuit -= OnQuit;
            OnGalroLioExit -= OnExit;
            OnGalroLioPermission -= OnPermission;
            OnGalroLioSkuRequest -= OnSkuRequest;
            OnGalroLioPhoneLink -= OnPhoneLink;
            OnGalroLioRedeem -= OnRedeem;
            OnGalroLioOnPurchaseResumed -= OnPurchaseResumed;
            OnGalroLioOnRecordResumed -= OnRecordResumed;
        }

        /// <summary>
        /// Each handler overwrites its fields, so only the last reply of each kind is kept.
        /// </summary>
        private void OnLogin(bool success, GalroLioUser user, GalroLioErrorCode errorCode, string errorMsg) { mLoginSuccess = success; mLoginUser = user; }
        private void OnPay(bool success, GalroLioPayRequest payRequest, GalroLioErrorCode errorCode, string errorMsg) { mPaySuccess = success; mPayRequest = payRequest; mPayErrorCode = errorCode; }
        private void OnQuit(bool success, GalroLioErrorCode errorCode, string errorMsg) { mQuitSuccess = success; }
        private void OnExit(bool success, GalroLioErrorCode errorCode, string errorMsg) { mExitSuccess = success; }
        private void OnPermission(bool success) { mPermission = success; }
        private void OnSkuRequest(bool success, GalroLioErrorCode errorCode, string errorMsg, GalroLioSkuItem[] skuItems, string[] invalidProductIds) { mSkuItems = skuItems; mInvalidProductIds = invalidProductIds; }
        private void OnPhoneLink(string phoneNum) { mPhone = phoneNum; }
        private void OnRedeem(string data) { mRedeemed = data; }
        private void OnPurchaseResumed(string[] internalIds) { mResumedIds = internalIds; }
        private void OnRecordResumed(string data) { mRecord = data; }

        /// <summary>
        /// A request for an item that is not consumable.
        /// </summary>
        private static GalroLioPayRequest Request(string internalItemId)
        {
            // isConsumable is left at false. itemIdSerial is 1L << 40 = 1099511627776, above the
            // int range, so the equality check in the pay test holds only if the high bits of the
            // serial come back intact.
            return new GalroLioPayRequest
            {
                orderId = "order-7", price = 600, exchangeRate = 10, unit = "coin", itemId = "gem",
                itemIdSerial = 1L << 40, itemName = "Gem", internalItemId = internalItemId,
            };
        }

        [Fact]
        public void GameStartAddsADispatcherThatTheFramesUpdate()
        {
            // RunFrame returns the number of components that have an Update method. Counting
            // before and after one more game start shows it added exactly one.
            int before = PlayerLoop.RunFrame();
            GalroLioOnGameStart();
            Assert.Equal(before + 1, PlayerLoop.RunFrame());
        }

        [Fact]
        public void SdkInfoComesBackAsStrings()
        {
            Assert.Equal("galroliosdk-stand-in", GalroLioGetType());
            Assert.Equal("0.1.0", GalroLioGetThirdPartyVersion());
            Assert.Equal("local", GalroLioGetChannelID());
            // The odd name is the SDK's own. The test expects an init error code of 0.
            Assert.Equal(0, QUARORIOGetInitErrorCode());
        }

        [Fact]
        public void CheckingPermissionsReplies()
        {
            Assert.True(GalroLioShouldCheckPermissions());
            GalroLioCheckPermissions();
            PlayerLoop.RunFrame();
            Assert.True(mPermission);
        }

        [Fact]
        public void LoginRepliesWithTheSignedInUser()
        {
            Assert.True(GalroLioIsLoginValid());
            GalroLioLogin();
            PlayerLoop.RunFrame();
            Assert.True(mLoginSuccess);
            Assert.NotNull(mLoginUser.id);
            Assert.Equal(mLoginUser, GalroLioGetCurrentUser());
            Assert.Equal(mLoginUser, GalroLioGetLastUser());
        }

        [Fact]
        public void LoginRepliesAfterAGarbageCollection()
        {
            // Collects, runs pending finalizers, then collects again, so objects freed only after
            // finalization are gone too before login. The login reply must still arrive after
            // that.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GalroLioLogin();
            PlayerLoop.RunFrame();
            Assert.True(mLoginSuccess);
        }

        [Fact]
        public void SwitchRepliesWithTheNextUser()
        {
            GalroLioLogin();
            PlayerLoop.RunFrame();
            // The first user's id is kept to show that the switch reply brings a different one.
            string first = mLoginUser.id;
            Assert.True(GalroLioIsSwitchValid());
            GalroLioSwitch();
            PlayerLoop.RunFrame();
            Assert.NotEqual(first, mLoginUser.id);
            Assert.Equal(mLoginUser, GalroLioGetCurrentUser());
        }

        [Fact]
        public void QuitSignsOutAndLeavesAnEmptyCurrentUser()
        {
            GalroLioLogin();
            PlayerLoop.RunFrame();
            Assert.True(GalroLioIsQuitValid());
            GalroLioQuit();
            PlayerLoop.RunFrame();
            Assert.True(mQuitSuccess);
            // After quit the current user is the default value, while the last user is still the
            // one who logged in.
            Assert.Equal(default(GalroLioUser), GalroLioGetCurrentUser());
            Assert.Equal(mLoginUser, GalroLioGetLastUser());
        }

        [Fact]
        public void ExitReplies()
        {
            Assert.True(GalroLioIsExitValid());
            GalroLioExit();
            PlayerLoop.RunFrame();
            Assert.True(mExitSuccess);
        }

        [Fact]
        public void PayRepliesUnpaidWithACopyOfTheRequest()
        {
            Assert.True(GalroLioIsPayValid());
            Assert.False(GalroLioShouldUnlockInApp());
            GalroLioPay(Request("gem-internal"));
            PlayerLoop.RunFrame();
            // Payments are unpaid unless GalroLioStubSetPaid(true) was called, so the reply is a
            // failure with kGalroLioErrorCodePayFailed.
            Assert.False(mPaySuccess);
            Assert.Equal(GalroLioErrorCode.kGalroLioErrorCodePayFailed, mPayErrorCode);
            // A second call to Request builds a separate but equal value, so this checks the
            // reply's fields rather than its identity.
            Assert.Equal(Request("gem-internal"), mPayRequest);
        }

        [Fact]
        public void QuerySkusRepliesWithItemsAndInvalidIds()
        {
            Assert.True(GalroLioIsQuerySkuValid());
            // The empty id is reported as invalid. The valid ones come back as items in the order
            // they were asked for.
            GalroLioQuerySkus(new[] { "gem.small", "", "gem.large" });
            PlayerLoop.RunFrame();
            Assert.Equal(new[] { "gem.small", "gem.large" }, Array.ConvertAll(mSkuItems, item => item.productId));
            Assert.Equal(GalroLioSkuItemType.kGalroLioSkuItemTypeInapp, mSkuItems[1].itemType);
            Assert.Equal("0.00", mSkuItems[1].formatPrice);
            Assert.Equal(new[] { "" }, mInvalidProductIds);
        }

        [Fact]
        public void QuerySkusWithNoValidIdGivesNullItems()
        {
            // With no valid id the items argument is null, not an empty array.
            GalroLioQuerySkus(new[] { "" });
            PlayerLoop.RunFrame();
            Assert.Null(mSkuItems);
            Assert.Equal(new[] { "" }, mInvalidProductIds);
        }

        [Fact]
        public void GameStartResumesAPaidNonConsumablePurchase()
        {
            // The finally block resets the paid flag even if Pay throws, so later tests still get
            // unpaid replies.
            GalroLioStubSetPaid(true);
            try
            {
                // No frame runs after this pay. The single frame after the following game start
                // must produce a successful pay reply and a resumed list that holds the item's
                // internal id.
                GalroLioPay(Request("sword-internal"));
            }
            finally
            {
                GalroLioStubSetPaid(false);
            }
            GalroLioOnGameStart();
            PlayerLoop.RunFrame();
            Assert.True(mPaySuccess);
            Assert.Contains("sword-internal", mResumedIds);
        }

        [Fact]
        public void ShareImageReachesTheNativeSide()
        {
            // No frame runs here: the call is recorded as soon as it is made, so it can be read
            // back immediately.
            GalroLioShareImage("/tmp/shot.png");
            Assert.Equal("GalroLioShareImage /tmp/shot.png", GalroLioStubLastCall());
        }

        [Fact]
        public void ReportEventReachesTheNativeSide()
        {
            GalroLioReportEvent("level_up", "3", "gold");
            Assert.Equal("GalroLioReportEvent level_up 3 gold", GalroLioStubLastCall());
        }

        [Fact]
        public void LinkPhoneRepliesWithThePhoneNumber()
        {
            Assert.True(GalroLioIsLinkPhoneValid());
            Assert.True(GalroLioShouldShowLinkPhoneButton());
            // The expected phone number is the exact string this library returns.
            GalroLioLinkPhone();
            PlayerLoop.RunFrame();
            Assert.Equal("13800000000", mPhone);
        }

        [Fact]
        public void RedeemingAGiftCodeRepliesWithIt()
        {
            Assert.True(GalroLioIsGiftCodeValid());
            GalroLioRedeemGiftCode();
            PlayerLoop.RunFrame();
            Assert.Equal("GIFT-2026", mRedeemed);
        }

        [Fact]
        public void GameStartResumesTheSavedRecord()
        {
            // The saved JSON string must come back unchanged through the record-resumed event
            // after the next game start and frame.
            GalroLioSaveRecord("{\"level\":3}");
            GalroLioOnGameStart();
            PlayerLoop.RunFrame();
            Assert.Equal("{\"level\":3}", mRecord);
        }
    }
}
