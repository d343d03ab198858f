/*
 * Wraps a native SDK library with static methods for login, account switching, quit and exit,
 * payment, SKU queries, phone linking, gift codes, event reports and record saving. Requests go
 * straight to native entry points, and replies come back later through ten static handlers that
 * the GalroLioSDK static constructor registers. Each handler copies native data into managed
 * structs, strings or arrays on whatever thread called it. It then queues a closure on
 * GalroLioSDKDispatcher, whose Update drains one shared static queue on the Unity main thread and
 * raises the matching public event there. Queued replies wait in that queue until a dispatcher
 * object exists, and GalroLioOnGameStart creates one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace GalroLio
{

    /// <summary>
    /// Placed on each private static handler in GalroLioSDK, together with the native callback
    /// delegate type that the handler matches.
    /// </summary>
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        private Type type;
        public MonoPInvokeCallbackAttribute(Type type)
        {
            this.type = type;
        }
    }

    /// <summary>
    /// Helpers that turn native pointers into managed values; a zero pointer yields a default or
    /// null result instead of an exception.
    /// </summary>
    internal class Utils
    {
        /// <summary>
        /// Copies one T out of native memory. A zero pointer returns default(T), so for
        /// GalroLioUser every string field is null. With shouldFree, the block is released only
        /// after Marshal.PtrToStructure has copied it, string fields included, into managed values.
        /// </summary>
        public static T PtrToStructure<T>(IntPtr ptr, bool shouldFree = false) where T : struct
        {
            if (ptr != IntPtr.Zero)
            {
                T result = (T)Marshal.PtrToStructure(ptr, typeof(T));
                if (shouldFree)
                {
                    Marshal.FreeHGlobal(ptr);
                }
                return result;
            }
            else
            {
                return default(T);
            }
        }

        public static T[] PtrToStructureArray<T>(IntPtr ptr, int size, bool shouldFree = false) where T : struct
        {
            if (ptr != IntPtr.Zero)
            {
                if (size > 0)
                {
                    // Marshal.SizeOf gives the unmanaged size, which can differ from the managed
                    // one. For GalroLioSkuItem in a 64-bit process, four 8-byte pointers plus a
                    // 4-byte enum pad out to 40 bytes.
                    int stride = Marshal.SizeOf(typeof(T));
                    T[] structures = new T[size];
                    for (int i = 0; i < size; i++)
                    {
                        // Item i starts stride*i bytes past ptr, so with a 40-byte stride item 2
                        // is read at ptr + 80. The base address is widened to Int64 so it is not
                        // truncated in a 64-bit process.
                        IntPtr ptrItem = new IntPtr(ptr.ToInt64() + stride * i);
                        structures[i] = (T)Marshal.PtrToStructure(ptrItem, typeof(T));
                    }
                    return structures;
                }
                // Reached only when size is 0 or negative. The block is released here only if
                // shouldFree is set, and null is returned, so callers get null rather than an
                // empty array for a zero count.
                if (shouldFree)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            // A zero pointer also ends here with null.
            return null;
        }

        /// <summary>
        /// Reads a zero-terminated UTF-8 string. Unlike the other helpers, shouldFree defaults to
        /// true, so a caller handing in memory the native side still owns must pass false, as every
        /// caller in this file does.
        /// </summary>
        public static string PtrToString(IntPtr ptr, bool shouldFree = true)
        {
            if (ptr != IntPtr.Zero)
            {
                int length = 0;
                // Counts bytes up to the first zero byte: for the bytes 0x61 0x62 0x00 the loop
                // stops with length 2. A zero pointer never reaches this loop and returns null
                // instead.
                while (Marshal.ReadByte(ptr, length) != 0)
                {
                    length++;
                }
                byte[] buffer = new byte[length];
                Marshal.Copy(ptr, buffer, 0, buffer.Length);
                // Freeing comes only after Marshal.Copy has moved the bytes into the managed
                // buffer, because decoding below reads that buffer and not the native block.
                if (shouldFree)
                {
                    Marshal.FreeHGlobal(ptr);
                }
                // Decoded as UTF-8, so a multi-byte character adds several bytes to the length
                // counted above.
                return Encoding.UTF8.GetString(buffer);
            }
            else
            {
                return null;
            }
        }
    }


    /// <summary>
    /// Unity component whose Update runs once per frame on the main thread. It is used to move
    /// native replies onto that thread.
    /// </summary>
    public class GalroLioSDKDispatcher : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Static, so every handler shares one queue no matter how many dispatcher objects exist.
        /// All access locks on the queue itself because native callbacks enqueue from other
        /// threads.
        /// </summary>
        private readonly static Queue<Action> sExecutionQueue = new Queue<Action>();

        private void Update()
        {
            // Actions run while the lock is held. The lock is reentrant, so an action that calls
            // AddAction on this thread does not deadlock, and because the loop rechecks Count,
            // that new action runs in the same frame. Other threads calling AddAction wait until
            // the drain finishes. If an action throws, the lock is released and the remaining
            // actions stay queued for the next frame.
            lock (sExecutionQueue)
            {
                while (sExecutionQueue.Count > 0)
                {
                    sExecutionQueue.Dequeue().Invoke();
                }
            }
        }

        /// <summary>
        /// Uses Unity APIs, so it must run on the main thread. DontDestroyOnLoad keeps the object
        /// across scene loads, so queued replies keep being drained after a scene change. Each call
        /// adds another object, and all of them drain the same static queue.
        /// </summary>
        public static void CreateGameObject()
        {
            var go = new UnityEngine.GameObject("GalroLioThreadDispatcher");
            go.AddComponent<GalroLioSDKDispatcher>();
            UnityEngine.Object.DontDestroyOnLoad(go);
        }

        /// <summary>
        /// Called from native-callback threads and takes the same lock as Update. A null action is
        /// dropped rather than queued, so Update never invokes null.
        /// </summary>
        public static void AddAction(Action action)
        {
            lock (sExecutionQueue)
            {
                if (action != null)
                {
                    sExecutionQueue.Enqueue(action);
                }
            }
        }
    }


    /// <summary>
    /// Static facade over the native library named by IMPORT_NATIVE. Requests are plain extern
    /// calls or thin wrappers, and replies surface as the public static events further down.
    /// </summary>
    public class GalroLioSDK
    {
        /// <summary>
        /// Library name passed to every DllImport; the runtime resolves it to the platform's usual
        /// library file name.
        /// </summary>
        private const string IMPORT_NATIVE = "galroliosdk";

        /// <summary>
        /// Values are explicit because native code passes these as plain integers. Zero is success
        /// and every failure is negative, so any new member must carry the native number.
        /// </summary>
        public enum GalroLioErrorCode
        {
            kGalroLioErrorCodeApkCommentInvalid = -100,
            kGalroLioErrorCodePayFailed = -36,
            kGalroLioErrorCodePayThirdPartyUserCanceled = -35,
            kGalroLioErrorCodePayItemOwned = -32,
            kGalroLioErrorCodePayItemUnavailable = -31,
            kGalroLioErrorCodeExitUserCanceled = -30,
            kGalroLioErrorCodePayLoginInvalid = -23,
            kGalroLioErrorCodePayActionTooFrequent = -22,
            kGalroLioErrorCodePayOnGoing = -21,
            kGalroLioErrorCodePayUserCanceled = -20,
            kGalroLioErrorCodeLoginSwitchAccount = -14,
            kGalroLioErrorCodeLoginThirdPartyNeedUpdate = -13,
            kGalroLioErrorCodeLoginThirdPartyNotInstalled = -12,
            kGalroLioErrorCodeLoginOnGoing = -11,
            kGalroLioErrorCodeLoginUserCanceled = -10,
            kGalroLioErrorCodeInitFailedRequireLogin = -5,
            kGalroLioErrorCodeNetwork = -2,
            kGalroLioErrorCodeUnknown = -1,
            kGalroLioErrorCodeSuccess = 0
        };

        /// <summary>
        /// None is -1, so Inapp becomes 0 and Subscription 1 by implicit increment. Inserting a
        /// member before them would shift both away from the native values.
        /// </summary>
        public enum GalroLioSkuItemType
        {
            kGalroLioSkuItemTypeNone = -1,
            kGalroLioSkuItemTypeInapp,
            kGalroLioSkuItemTypeSubscription
        }

        /// <summary>
        /// Marshalled with the default sequential layout, so the field order must match the native
        /// struct. Each LPStr field is read from a zero-terminated char pointer.
        /// </summary>
        public struct GalroLioUser
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string id;
            [MarshalAs(UnmanagedType.LPStr)]
            public string token;
            [MarshalAs(UnmanagedType.LPStr)]
            public string userName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string avatarUrl;
        }

        /// <summary>
        /// itemType is marshalled as a 32-bit integer, so the values of GalroLioSkuItemType must
        /// match the native enum.
        /// </summary>
        public struct GalroLioSkuItem
        {
            /// <summary>
            /// Four string pointers come before itemType. PtrToStructureArray relies on
            /// Marshal.SizeOf of exactly this layout for its stride.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string title;
            [MarshalAs(UnmanagedType.LPStr)]
            public string description;
            [MarshalAs(UnmanagedType.LPStr)]
            public string formatPrice;
            [MarshalAs(UnmanagedType.LPStr)]
            public string productId;
            public GalroLioSkuItemType itemType;
        }

        /// <summary>
        /// Written to native memory by GalroLioPay and read back by the pay callback, so field
        /// order and types must match the native struct on both paths.
        /// </summary>
        public struct GalroLioPayRequest
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string orderId; // 订单号：业务方生成的唯一流水号
            public uint price; // 单位：分，现金价格
            public double exchangeRate; // 游戏币和现金比例，不能为 0，否则支付宝和微信会失败
            [MarshalAs(UnmanagedType.LPStr)]
            public string unit; // 游戏币单位
            [MarshalAs(UnmanagedType.LPStr)]
            public string itemId; // 游戏物品 ID
            /// <summary>
            /// A C# long is always 64 bits, so the native field must be a 64-bit integer for the
            /// following fields to line up.
            /// </summary>
            public long itemIdSerial; // 游戏物品序号
            [MarshalAs(UnmanagedType.LPStr)]
            public string itemName; // 游戏物品名
            [MarshalAs(UnmanagedType.LPStr)]
            public string itemDesc; // 物品描述
            [MarshalAs(UnmanagedType.LPStr)]
            public string coinIconPath; // 游戏币图片本地绝对路径，null 则使用 SDK 默认图片
            [MarshalAs(UnmanagedType.LPStr)]
            public string extension; // 厂商自定义字段
            [MarshalAs(UnmanagedType.LPStr)]
            public string internalItemId; // 游戏物品 ID
            /// <summary>
            /// A bool field in a marshalled struct defaults to a 4-byte integer, not one byte, so
            /// the native field must be 4 bytes wide.
            /// </summary>
            public bool isConsumable; // 是否为可重复购买的商品
        }

        /// <summary>
        /// Each delegate describes a native function pointer with the cdecl convention. The
        /// parameter types and their order must match how the native side calls it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GalroLioLoginCallback(bool success, IntPtr userPtr, GalroLioErrorCode errorCode, string errorMsg);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GalroLioPayCallback(bool success, IntPtr payRequestPtr, GalroLioErrorCode errorCode, string errorMsg);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GalroLioQuitCallback(bool success, GalroLioErrorCode errorCode, string errorMsg);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GalroLioExitCallback(bool success, GalroLioErrorCode errorCode, string errorMsg);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GalroLioPermissionCallback(bool success);
        /// <summary>
        /// SizeParamIndex is zero-based, so 6 points at invalidProductIdsSize, the seventh
        /// parameter: with invalidProductIdsSize 3, the marshaller reads three char pointers into
        /// invalidProductIds. The SKU items instead arrive as a raw pointer plus skuItemsSize and
        /// are converted by Utils.PtrToStructureArray.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GalroLioSkuRequestCallback(bool success, GalroLioErrorCode errorCode, string errorMsg, IntPtr skuItemsPtr, int skuItemsSize, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 6)]string[] invalidProductIds, int invalidProductIdsSize);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GalroLioPhoneLinkCallback(string phoneNum);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GalroLioRedeemCallback(string data);

        /// <summary>
        /// SizeParamIndex 1 takes the array length from size.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GalroLioOnPurchaseResumedCallback([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 1)]string[] internalIds, int size);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void GalroLioOnRecordResumedCallback([MarshalAs(UnmanagedType.LPStr)]string data);


        /// <summary>
        /// Each Register call hands the native side one function pointer, and the static
        /// constructor calls all ten once.
        /// </summary>
        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioRegisterLoginCallback")]
        private static extern void GalroLioRegisterLoginCallback(GalroLioLoginCallback callback);
        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioRegisterPayCallback")]
        private static extern void GalroLioRegisterPayCallback(GalroLioPayCallback callback);
        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioRegisterQuitCallback")]
        private static extern void GalroLioRegisterQuitCallback(GalroLioQuitCallback callback);
        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioRegisterExitCallback")]
        private static extern void GalroLioRegisterExitCallback(GalroLioExitCallback callback);
        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioRegisterPermissionCallback")]
        private static extern void GalroLioRegisterPermissionCallback(GalroLioPermissionCallback callback);
        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioRegisterSkuRequestCallback")]
        private static extern void GalroLioRegisterSkuRequestCallback(GalroLioSkuRequestCallback callback);
        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioRegisterPhoneLinkCallback")]
        private static extern void GalroLioRegisterPhoneLinkCallback(GalroLioPhoneLinkCallback callback);
        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioRegisterRedeemCallback")]
        private static extern void GalroLioRegisterRedeemCallback(GalroLioRedeemCallback callback);
        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioRegisterOnPurchaseResumedCallback")]
        private static extern void GalroLioRegisterOnPurchaseResumedCallback(GalroLioOnPurchaseResumedCallback callback);
        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioRegisterOnRecordResumedCallback")]
        private static extern void GalroLioRegisterOnRecordResumedCallback(GalroLioOnRecordResumedCallback callback);

        // Kept for the life of the program: the native side holds only function pointers to them.
        private static GalroLioLoginCallback sLoginCallback;
        private static GalroLioPayCallback sPayCallback;
        private static GalroLioQuitCallback sQuitCallback;
        private static GalroLioExitCallback sExitCallback;
        private static GalroLioPermissionCallback sPermissionCallback;
        private static GalroLioSkuRequestCallback sSkuRequestCallback;
        private static GalroLioPhoneLinkCallback sPhoneLinkCallback;
        private static GalroLioRedeemCallback sRedeemCallback;
        private static GalroLioOnPurchaseResumedCallback sOnPurchaseResumedCallback;
        private static GalroLioOnRecordResumedCallback sOnRecordResumedCallback;

        /// <summary>
        /// The static constructor runs before the first use of any GalroLioSDK member. That
        /// guarantees every native reply already has a managed entry point registered before the
        /// first request is sent. All handlers are static methods, so no instance is needed to
        /// receive them.
        /// </summary>
        static GalroLioSDK()
        {
            // The assignment inside the argument stores the delegate in its static field before it
            // is passed, so the field and the native pointer refer to the same delegate object.
            GalroLioRegisterLoginCallback(sLoginCallback = OnGalroLioLoginCallback);
            GalroLioRegisterPayCallback(sPayCallback = OnGalroLioPayCallback);
            GalroLioRegisterQuitCallback(sQuitCallback = OnGalroLioQuitCallback);
            GalroLioRegisterExitCallback(sExitCallback = OnGalroLioExitCallback);
            GalroLioRegisterPermissionCallback(sPermissionCallback = OnGalroLioPermissionCallback);
            GalroLioRegisterSkuRequestCallback(sSkuRequestCallback = OnGalroLioSkuRequestCallback);
            GalroLioRegisterPhoneLinkCallback(sPhoneLinkCallback = OnGalroLioPhoneLinkCallback);
            GalroLioRegisterRedeemCallback(sRedeemCallback = OnGalroLioRedeemCallback);
            GalroLioRegisterOnPurchaseResumedCallback(sOnPurchaseResumedCallback = OnGalroLioOnPurchaseResumeCallback);
            GalroLioRegisterOnRecordResumedCallback(sOnRecordResumedCallback = OnGalroLioOnRecordResumedCallback);
        }


        // @Deprecated. Response String is locate on SDK
        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioGetType")]
        private static extern IntPtr GalroLioGetTypeImpl();
        /// <summary>
        /// A zero pointer returns null. The other two getters below behave the same way.
        /// </summary>
        public static string GalroLioGetType()
        {
            return Utils.PtrToString(GalroLioGetTypeImpl(), false);
        }

        // @Deprecated. Response String is locate on SDK
        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioGetThirdPartyVersion")]
        private static extern IntPtr GalroLioGetThirdPartyVersionImpl();
        public static string GalroLioGetThirdPartyVersion()
        {
            return Utils.PtrToString(GalroLioGetThirdPartyVersionImpl(), false);
        }

        // @Deprecated. Response String is locate on SDK
        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioGetChannelID")]
        private static extern IntPtr GalroLioGetChannelIDImpl();
        public static string GalroLioGetChannelID()
        {
            return Utils.PtrToString(GalroLioGetChannelIDImpl(), false);
        }

        /// <summary>
        /// These public externs call the native library directly with no managed wrapper. Their
        /// bool results use the default 4-byte marshalling, so the native functions must return a
        /// 4-byte value.
        /// </summary>
        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioShouldCheckPermissions")]
        public static extern bool GalroLioShouldCheckPermissions();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioCheckPermissions")]
        public static extern void GalroLioCheckPermissions();

        /// <summary>
        /// Returns a raw int rather than GalroLioErrorCode; cast it before comparing with enum
        /// members.
        /// </summary>
        [DllImport(IMPORT_NATIVE, EntryPoint = "QUARORIOGetInitErrorCode")]
        public static extern int QUARORIOGetInitErrorCode();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioIsLoginValid")]
        public static extern bool GalroLioIsLoginValid();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioLogin")]
        public static extern void GalroLioLogin();


        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioGetCurrentUser")]
        private static extern IntPtr GalroLioGetCurrentUserImpl();
        public static GalroLioUser GalroLioGetCurrentUser()
        {
            // An empty GalroLioUser, with every field null, means the native side returned no
            // user.
            return Utils.PtrToStructure<GalroLioUser>(GalroLioGetCurrentUserImpl());
        }

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioGetLastUser")]
        private static extern IntPtr GalroLioGetLastUserImpl();
        /// <summary>
        /// Uses the same conversion as GalroLioGetCurrentUser, with the same empty result on a zero
        /// pointer. The native memory is not freed here because shouldFree is left false.
        /// </summary>
        public static GalroLioUser GalroLioGetLastUser()
        {
            return Utils.PtrToStructure<GalroLioUser>(GalroLioGetLastUserImpl());
        }

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioIsSwitchValid")]
        public static extern bool GalroLioIsSwitchValid();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioSwitch")]
        public static extern void GalroLioSwitch();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioIsQuitValid")]
        public static extern bool GalroLioIsQuitValid();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioQuit")]
        public static extern void GalroLioQuit();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioIsExitValid")]
        public static extern bool GalroLioIsExitValid();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioExit")]
        public static extern void GalroLioExit();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioIsPayValid")]
        public static extern bool GalroLioIsPayValid();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioShouldUnlockInApp")]
        public static extern bool GalroLioShouldUnlockInApp();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioPay")]
        private static extern void GalroLioPayImpl(IntPtr payRequestPtr);
        /// <summary>
        /// Copies the request into a freshly allocated unmanaged block sized by Marshal.SizeOf,
        /// turning each string field into an unmanaged copy, and passes that block's address to
        /// native code. fDeleteOld is false because the new block holds no earlier strings to
        /// release.
        /// </summary>
        public static void GalroLioPay(GalroLioPayRequest payRequest)
        {
            IntPtr payRequestPtr = Marshal.AllocHGlobal(Marshal.SizeOf(payRequest));
            Marshal.StructureToPtr(payRequest, payRequestPtr, false);
            GalroLioPayImpl(payRequestPtr);
        }

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioShareImage")]
        public static extern void GalroLioShareImage([MarshalAs(UnmanagedType.LPStr)]string path);

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioIsQuerySkuValid")]
        public static extern bool GalroLioIsQuerySkuValid();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioQuerySkus")]
        private static extern void GalroLioQuerySkusImpl([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 1)]string[] productIds, int size);
        /// <summary>
        /// A null array is passed with size 0 instead of throwing on Length, so the native side
        /// receives a null pointer and a zero count.
        /// </summary>
        public static void GalroLioQuerySkus(string[] productIds)
        {
            GalroLioQuerySkusImpl(productIds, productIds == null ? 0 : productIds.Length);
        }

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioIsLinkPhoneValid")]
        public static extern bool GalroLioIsLinkPhoneValid();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioShouldShowLinkPhoneButton")]
        public static extern bool GalroLioShouldShowLinkPhoneButton();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioLinkPhone")]
        public static extern void GalroLioLinkPhone();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioIsGiftCodeValid")]
        public static extern bool GalroLioIsGiftCodeValid();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioRedeemGiftCode")]
        public static extern void GalroLioRedeemGiftCode();

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioOnGameStart")]
        private static extern void GalroLioOnGameStartImpl();
        public static void GalroLioOnGameStart()
        {
            GalroLioSDKDispatcher.CreateGameObject();  // 提前在主线程调用，创建窗口等会用到。
            // The dispatcher exists before the native start call, so any reply produced during
            // start has something to drain it. Replies queued earlier simply wait in the static
            // queue until the dispatcher's first Update.
            GalroLioOnGameStartImpl();
        }

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioReportEvent")]
        private static extern void GalroLioReportEventImpl([MarshalAs(UnmanagedType.LPStr)]string name, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 2)]string[] args, int argsSize);
        /// <summary>
        /// With no extra arguments, params supplies an empty array and argsSize is 0. For
        /// GalroLioReportEvent("x", "a", "b"), argsSize is 2 and both strings are passed as char
        /// pointers.
        /// </summary>
        public static void GalroLioReportEvent(string name, params string[] args)
        {
            GalroLioReportEventImpl(name, args, args.Length);
        }

        [DllImport(IMPORT_NATIVE, EntryPoint = "GalroLioSaveRecord")]
        public static extern void GalroLioSaveRecord([MarshalAs(UnmanagedType.LPStr)]string record);

        /// <summary>
        /// Public signatures raised on the main thread, with native pointers already replaced by
        /// managed structs and arrays.
        /// </summary>
        public delegate void GalroLioLoginDelegate(bool success, GalroLioUser user, GalroLioErrorCode errorCode, string errorMsg);
        public delegate void GalroLioPayDelegate(bool success, GalroLioPayRequest payRequest, GalroLioErrorCode errorCode, string errorMsg);
        public delegate void GalroLioQuitDelegate(bool success, GalroLioErrorCode errorCode, string errorMsg);
        public delegate void GalroLioExitDelegate(bool success, GalroLioErrorCode errorCode, string errorMsg);
        public delegate void GalroLioPermissionDelegate(bool success);
        public delegate void GalroLioSkuRequestDelegate(bool success, GalroLioErrorCode errorCode, string errorMsg, GalroLioSkuItem[] skuItems, string[] invalidProductIds);
        public delegate void GalroLioPhoneLinkDelegate(string phoneNum);
        public delegate void GalroLioRedeemDelegate(string data);
        public delegate void GalroLioOnPurchaseResumedDelegate(string[] internalIds);
        public delegate void GalroLioOnRecordResumedDelegate(string data);

        /// <summary>
        /// Events are static, so subscribers stay attached until removed. Each handler reads its
        /// event when the queued action runs, not when native code calls back.
        /// </summary>
        public static event GalroLioLoginDelegate OnGalroLioLogin;
        [MonoPInvokeCallback(typeof(GalroLioLoginCallback))]
        private static void OnGalroLioLoginCallback(bool success, IntPtr userPtr, GalroLioErrorCode errorCode, string errorMsg)
        {
            // The struct is copied here, on the calling thread, so the queued closure carries only
            // managed data. The null check runs later on the main thread, so a subscriber added
            // before the next Update still receives this reply. A zero userPtr gives a user with
            // all fields null.
            GalroLioUser user = Utils.PtrToStructure<GalroLioUser>(userPtr);
            GalroLioSDKDispatcher.AddAction(() =>
            {
                if (OnGalroLioLogin != null)
                {
                    OnGalroLioLogin(success, user, errorCode, errorMsg);
                }
            });
        }

        public static event GalroLioPayDelegate OnGalroLioPay;
        [MonoPInvokeCallback(typeof(GalroLioPayCallback))]
        private static void OnGalroLioPayCallback(bool success, IntPtr payRequestPtr, GalroLioErrorCode errorCode, string errorMsg)
        {
            // Same pattern as login. A zero pointer gives a default request with null strings,
            // price 0, exchangeRate 0 and isConsumable false.
            GalroLioPayRequest payRequest = Utils.PtrToStructure<GalroLioPayRequest>(payRequestPtr);
            GalroLioSDKDispatcher.AddAction(() =>
            {
                if (OnGalroLioPay != null)
                {
                    OnGalroLioPay(success, payRequest, errorCode, errorMsg);
                }
            });
        }

        public static event GalroLioQuitDelegate OnGalroLioQuit;
        [MonoPInvokeCallback(typeof(GalroLioQuitCallback))]
        private static void OnGalroLioQuitCallback(bool success, GalroLioErrorCode errorCode, string errorMsg)
        {
            // Only plain values arrive here, so the closure captures them directly without any
            // conversion.
            GalroLioSDKDispatcher.AddAction(() =>
            {
                if (OnGalroLioQuit != null)
                {
                    OnGalroLioQuit(success, errorCode, errorMsg);
                }
            });
        }

        public static event GalroLioExitDelegate OnGalroLioExit;
        [MonoPInvokeCallback(typeof(GalroLioExitCallback))]
        private static void OnGalroLioExitCallback(bool success, GalroLioErrorCode errorCode, string errorMsg)
        {
            GalroLioSDKDispatcher.AddAction(() =>
            {
                if (OnGalroLioExit != null)
                {
                    OnGalroLioExit(success, errorCode, errorMsg);
                }
            });
        }

        public static event GalroLioPermissionDelegate OnGalroLioPermission;
        [MonoPInvokeCallback(typeof(GalroLioPermissionCallback))]
        private static void OnGalroLioPermissionCallback(bool success)
        {
            // A subscriber that attaches after this runs misses the reply, because the queued
            // action is dropped once it has been invoked.
            GalroLioSDKDispatcher.AddAction(() =>
            {
                if (OnGalroLioPermission != null)
                {
                    OnGalroLioPermission(success);
                }
            });
        }

        public static event GalroLioSkuRequestDelegate OnGalroLioSkuRequest;
        [MonoPInvokeCallback(typeof(GalroLioSkuRequestCallback))]
        private static void OnGalroLioSkuRequestCallback(bool success, GalroLioErrorCode errorCode, string errorMsg, IntPtr skuItemsPtr, int skuItemsSize, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 6)]string[] invalidProductIds, int invalidProductIdsSize)
        {
            // skuItems is null, not empty, when the pointer is zero or skuItemsSize is 0 or less.
            // invalidProductIds has already been built into a managed array by the marshaller from
            // its count.
            GalroLioSkuItem[] skuItems = Utils.PtrToStructureArray<GalroLioSkuItem>(skuItemsPtr, skuItemsSize);
            GalroLioSDKDispatcher.AddAction(() =>
            {
                if (OnGalroLioSkuRequest != null)
                {
                    OnGalroLioSkuRequest(success, errorCode, errorMsg, skuItems, invalidProductIds);
                }
            });
        }

        public static event GalroLioPhoneLinkDelegate OnGalroLioPhoneLink;
        [MonoPInvokeCallback(typeof(GalroLioPhoneLinkCallback))]
        private static void OnGalroLioPhoneLinkCallback(string phoneNum)
        {
            // phoneNum has already been converted to a managed string by the marshaller, so the
            // closure holds no native pointer.
            GalroLioSDKDispatcher.AddAction(() =>
            {
                if (OnGalroLioPhoneLink != null)
                {
                    OnGalroLioPhoneLink(phoneNum);
                }
            });
        }

        public static event GalroLioRedeemDelegate OnGalroLioRedeem;
        [MonoPInvokeCallback(typeof(GalroLioRedeemCallback))]
        private static void OnGalroLioRedeemCallback(string data)
        {
            // Forwarded unchanged; any parsing of data is left to the subscriber.
            GalroLioSDKDispatcher.AddAction(() =>
            {
                if (OnGalroLioRedeem != null)
                {
                    OnGalroLioRedeem(data);
                }
            });
        }

        public static event GalroLioOnPurchaseResumedDelegate OnGalroLioOnPurchaseResumed;
        [MonoPInvokeCallback(typeof(GalroLioOnPurchaseResumedCallback))]
        private static void OnGalroLioOnPurchaseResumeCallback([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 1)]string[] internalIds, int size)
        {
            // The array was sized from size before this handler ran, so only the array is
            // forwarded and the count is dropped.
            GalroLioSDKDispatcher.AddAction(() =>
            {
                if (OnGalroLioOnPurchaseResumed != null)
                {
                    OnGalroLioOnPurchaseResumed(internalIds);
                }
            });
        }

        public static event GalroLioOnRecordResumedDelegate OnGalroLioOnRecordResumed;
        [MonoPInvokeCallback(typeof(GalroLioOnRecordResumedCallback))]
        private static void OnGalroLioOnRecordResumedCallback(string data)
        {
            // Marked LPStr explicitly, unlike the phone-link and redeem handlers, but in all three
            // the string is already managed before it is queued.
            GalroLioSDKDispatcher.AddAction(() =>
            {
                if (OnGalroLioOnRecordResumed != null)
                {
                    OnGalroLioOnRecordResumed(data);
                }
            });
        }


    }
}
