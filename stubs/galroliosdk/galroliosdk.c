/*
 * A plain stand-in for the native galroliosdk library, the sign-in and billing service that
 * src/GalroLioSDK.cs imports. The real SDK can't be had here and is not rebuilt: this file
 * exports the same entry points and answers on the calling thread through the registered
 * callbacks. Payment answers unpaid unless a test calls GalroLioStubSetPaid.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    char *id;
    char *token;
    char *userName;
    char *avatarUrl;
} GalroLioUser;

typedef struct
{
    const char *title;
    const char *description;
    const char *formatPrice;
    const char *productId;
    int32_t itemType;
} GalroLioSkuItem;

typedef struct
{
    char *orderId;
    uint32_t price;
    double exchangeRate;
    char *unit;
    char *itemId;
    int64_t itemIdSerial;
    char *itemName;
    char *itemDesc;
    char *coinIconPath;
    char *extension;
    char *internalItemId;
    int32_t isConsumable;
} GalroLioPayRequest;

enum
{
    kGalroLioErrorCodePayFailed = -36,
    kGalroLioErrorCodeSuccess = 0,
    kGalroLioSkuItemTypeInapp = 0
};

typedef void (*GalroLioLoginCallback)(int32_t success, GalroLioUser *user, int32_t errorCode, const char *errorMsg);
typedef void (*GalroLioPayCallback)(int32_t success, GalroLioPayRequest *payRequest, int32_t errorCode, const char *errorMsg);
typedef void (*GalroLioResultCallback)(int32_t success, int32_t errorCode, const char *errorMsg);
typedef void (*GalroLioPermissionCallback)(int32_t success);
typedef void (*GalroLioSkuRequestCallback)(int32_t success, int32_t errorCode, const char *errorMsg, GalroLioSkuItem *skuItems, int32_t skuItemsSize, const char **invalidProductIds, int32_t invalidProductIdsSize);
typedef void (*GalroLioStringCallback)(const char *data);
typedef void (*GalroLioOnPurchaseResumedCallback)(const char **internalIds, int32_t size);

static GalroLioLoginCallback sLoginCallback;
static GalroLioPayCallback sPayCallback;
static GalroLioResultCallback sQuitCallback;
static GalroLioResultCallback sExitCallback;
static GalroLioPermissionCallback sPermissionCallback;
static GalroLioSkuRequestCallback sSkuRequestCallback;
static GalroLioStringCallback sPhoneLinkCallback;
static GalroLioStringCallback sRedeemCallback;
static GalroLioOnPurchaseResumedCallback sOnPurchaseResumedCallback;
static GalroLioStringCallback sOnRecordResumedCallback;

static int sUserCount;
static GalroLioUser *sCurrentUser;
static GalroLioUser *sLastUser;
static GalroLioUser sReplyUser;
static int32_t sPaid;
static char **sOwnedItemIds;
static int32_t sOwnedItemCount;
static char *sRecord;
static char sLastCall[4096];

void GalroLioRegisterLoginCallback(GalroLioLoginCallback callback) { sLoginCallback = callback; }
void GalroLioRegisterPayCallback(GalroLioPayCallback callback) { sPayCallback = callback; }
void GalroLioRegisterQuitCallback(GalroLioResultCallback callback) { sQuitCallback = callback; }
void GalroLioRegisterExitCallback(GalroLioResultCallback callback) { sExitCallback = callback; }
void GalroLioRegisterPermissionCallback(GalroLioPermissionCallback callback) { sPermissionCallback = callback; }
void GalroLioRegisterSkuRequestCallback(GalroLioSkuRequestCallback callback) { sSkuRequestCallback = callback; }
void GalroLioRegisterPhoneLinkCallback(GalroLioStringCallback callback) { sPhoneLinkCallback = callback; }
void GalroLioRegisterRedeemCallback(GalroLioStringCallback callback) { sRedeemCallback = callback; }
void GalroLioRegisterOnPurchaseResumedCallback(GalroLioOnPurchaseResumedCallback callback) { sOnPurchaseResumedCallback = callback; }
void GalroLioRegisterOnRecordResumedCallback(GalroLioStringCallback callback) { sOnRecordResumedCallback = callback; }

/* The SDK owns the strings it returns: the C# side only copies them. */
const char *GalroLioGetType(void) { return "galroliosdk-stand-in"; }
const char *GalroLioGetThirdPartyVersion(void) { return "0.1.0"; }
const char *GalroLioGetChannelID(void) { return "local"; }
int32_t QUARORIOGetInitErrorCode(void) { return kGalroLioErrorCodeSuccess; }

int32_t GalroLioShouldCheckPermissions(void) { return 1; }
void GalroLioCheckPermissions(void) { sPermissionCallback(1); }

int32_t GalroLioIsLoginValid(void) { return 1; }
int32_t GalroLioIsSwitchValid(void) { return 1; }
int32_t GalroLioIsQuitValid(void) { return 1; }
int32_t GalroLioIsExitValid(void) { return 1; }
int32_t GalroLioIsPayValid(void) { return 1; }
int32_t GalroLioIsQuerySkuValid(void) { return 1; }
int32_t GalroLioIsLinkPhoneValid(void) { return 1; }
int32_t GalroLioShouldShowLinkPhoneButton(void) { return 1; }
int32_t GalroLioIsGiftCodeValid(void) { return 1; }
/* Nothing is unlocked without payment. */
int32_t GalroLioShouldUnlockInApp(void) { return 0; }

static char *Format(const char *format, int id)
{
    char buffer[64];
    snprintf(buffer, sizeof buffer, format, id);
    return strdup(buffer);
}

/* Each user stays allocated for the user getters. The login reply's user is the SDK's own and
 * lives only while the callback runs: it is cleared once the callback returns. */
static void SignInNextUser(void)
{
    GalroLioUser *user = malloc(sizeof *user);
    int id = ++sUserCount;
    user->id = Format("%d", id);
    user->token = Format("token-%d", id);
    user->userName = Format("player%d", id);
    user->avatarUrl = Format("avatar/%d.png", id);
    sCurrentUser = sLastUser = user;
    sReplyUser = *user;
    sLoginCallback(1, &sReplyUser, kGalroLioErrorCodeSuccess, NULL);
    memset(&sReplyUser, 0, sizeof sReplyUser);
}

void GalroLioLogin(void) { SignInNextUser(); }
void GalroLioSwitch(void) { SignInNextUser(); }
GalroLioUser *GalroLioGetCurrentUser(void) { return sCurrentUser; }
GalroLioUser *GalroLioGetLastUser(void) { return sLastUser; }

void GalroLioQuit(void)
{
    sCurrentUser = NULL;
    sQuitCallback(1, kGalroLioErrorCodeSuccess, NULL);
}

void GalroLioExit(void) { sExitCallback(1, kGalroLioErrorCodeSuccess, NULL); }

/* For the tests alone: whether the next payments are made. */
void GalroLioStubSetPaid(int32_t paid) { sPaid = paid; }

void GalroLioPay(GalroLioPayRequest *payRequest)
{
    if (!sPaid)
    {
        sPayCallback(0, payRequest, kGalroLioErrorCodePayFailed, "not paid");
        return;
    }
    if (!payRequest->isConsumable && payRequest->internalItemId != NULL)
    {
        sOwnedItemIds = realloc(sOwnedItemIds, (sOwnedItemCount + 1) * sizeof *sOwnedItemIds);
        sOwnedItemIds[sOwnedItemCount++] = strdup(payRequest->internalItemId);
    }
    sPayCallback(1, payRequest, kGalroLioErrorCodeSuccess, NULL);
}

void GalroLioQuerySkus(const char **productIds, int32_t size)
{
    GalroLioSkuItem *items = calloc(size > 0 ? size : 1, sizeof *items);
    const char **invalidIds = calloc(size > 0 ? size : 1, sizeof *invalidIds);
    int32_t itemCount = 0, invalidCount = 0;
    for (int32_t i = 0; i < size; i++)
    {
        const char *id = productIds[i];
        if (id == NULL || id[0] == '\0')
        {
            invalidIds[invalidCount++] = id;
            continue;
        }
        GalroLioSkuItem item = { id, "", "0.00", id, kGalroLioSkuItemTypeInapp };
        items[itemCount++] = item;
    }
    sSkuRequestCallback(1, kGalroLioErrorCodeSuccess, NULL, itemCount > 0 ? items : NULL, itemCount, invalidIds, invalidCount);
    free(items);
    free(invalidIds);
}

/* Stand for what a player types into the SDK's dialogs. */
void GalroLioLinkPhone(void) { sPhoneLinkCallback(getenv("GALROLIO_PHONE")); }
void GalroLioRedeemGiftCode(void) { sRedeemCallback(getenv("GALROLIO_GIFT_CODE")); }

void GalroLioSaveRecord(const char *record)
{
    free(sRecord);
    sRecord = record != NULL ? strdup(record) : NULL;
}

void GalroLioOnGameStart(void)
{
    if (sRecord != NULL)
    {
        sOnRecordResumedCallback(sRecord);
    }
    if (sOwnedItemCount > 0)
    {
        sOnPurchaseResumedCallback((const char **)sOwnedItemIds, sOwnedItemCount);
    }
}

static void PrintLastCall(void)
{
    puts(sLastCall);
    fflush(stdout);
}

void GalroLioShareImage(const char *path)
{
    snprintf(sLastCall, sizeof sLastCall, "GalroLioShareImage %s", path != NULL ? path : "(null)");
    PrintLastCall();
}

void GalroLioReportEvent(const char *name, const char **args, int32_t argsSize)
{
    int length = snprintf(sLastCall, sizeof sLastCall, "GalroLioReportEvent %s", name != NULL ? name : "(null)");
    for (int32_t i = 0; i < argsSize && length < (int)sizeof sLastCall; i++)
    {
        length += snprintf(sLastCall + length, sizeof sLastCall - length, " %s", args[i] != NULL ? args[i] : "(null)");
    }
    PrintLastCall();
}

/* For the tests alone: the line that the last share or report printed, as a copy to free. */
char *GalroLioStubLastCall(void) { return strdup(sLastCall); }
