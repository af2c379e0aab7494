/*
 * Declares the managed entry points into the native camera SDK library, so C# code can start and
 * stop the SDK, enumerate and open devices, browse storage volumes and image items, pull image
 * data, drive release and the viewfinder, and read or change shooting settings. The class holds no
 * state. Apart from the CDSDK_DLL constant, each member is a static extern that marshals its
 * arguments straight to the DLL. Data moves through handles: a call such as CDOpenSource or an
 * EnumReset writes a handle into a ref parameter, and later calls take that handle by value.
 * Enumerable things follow one shape: Reset to get an enum handle, Next to read one element per
 * call, Count for the total, and Release taking that same handle.
 */
using System;
using System.Windows.Forms;
using cdUint=System.UInt32;
using cdLP=System.IntPtr;
using cdHANDLE=System.UInt32;
using cdULong=System.UInt32;
using cdPTR=System.UInt32;
using cdUShort=System.UInt16;
using System.Runtime.InteropServices;

namespace CannonDeviceLib
{
    /// <summary>
    /// Every signature uses StdCall and sets EntryPoint to the same text as the method name, so
    /// renaming a C# method leaves the bound export unchanged. Editing EntryPoint changes which
    /// native function is called. Handles, counts and options are all declared as the 32-bit
    /// cdULong alias, so the compiler cannot tell a source handle from a volume, item or enum
    /// handle, and passing the wrong kind still builds.
    /// </summary>
    public class cdAPI
    {
        /// <summary>
        /// The relative path is resolved when the first imported method is called, not at build
        /// time. If the DLL cannot be reached from where the process runs, that first call throws
        /// DllNotFoundException. Every DllImport below names this one constant, so changing it
        /// redirects all entry points together.
        /// </summary>
        public const string CDSDK_DLL = "..\\..\\..\\CanonSDK\\CDSDK\\redist\\CDSDK.dll";

        /// <summary>
        /// pVersion is passed [In, Out] by reference, so the native side sees what the caller put
        /// in the struct and can write back into it. Option goes through as a plain 32-bit value.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDStartSDK")]
        public static extern cdULong CDStartSDK([In, Out] ref cdType.cdVersionInfo pVersion, [In] cdULong Option);

        /// <summary>
        /// Takes no arguments and no handle, so it acts on the SDK as a whole rather than on one
        /// opened source.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDFinishSDK")]
        public static extern cdULong CDFinishSDK();

        /// <summary>
        /// Fills the same cdVersionInfo struct as CDStartSDK, but takes no Option argument.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetSDKVersion")]
        public static extern cdULong CDGetSDKVersion([In, Out] ref cdType.cdVersionInfo pVersion);

        //-----------------------
        //for デバイス操作
        //-----------------------
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetPreviousDeviceInfo")]
        public static extern cdULong CDGetPreviousDeviceInfo([In] cdULong Selected, [In, Out] ref cdType.cdSourceInfo pSourceInfo);
        /// <summary>
        /// Kind is forwarded unchanged. The value written into phEnum is the hEnum that
        /// CDEnumDeviceNext, CDGetDeviceCount and CDEnumDeviceRelease take. Because phEnum is [In,
        /// Out], whatever the caller stored there beforehand is also visible to the native side.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumDeviceReset")]
        public static extern cdULong CDEnumDeviceReset([In] cdULong Kind, [In, Out] ref cdULong phEnum);
        /// <summary>
        /// Each call writes one cdSourceInfo into pSourceInfo. CDOpenSource and
        /// CDGetPreviousDeviceInfo use the same struct type, so a filled result can be handed to
        /// CDOpenSource as it is.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumDeviceNext")]
        public static extern cdULong CDEnumDeviceNext([In] cdULong hEnum, [In, Out] ref cdType.cdSourceInfo pSourceInfo);
        /// <summary>
        /// A ref UInt32 is marshaled as a pointer to one 32-bit slot, so the caller's local
        /// variable is overwritten in place with the count.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetDeviceCount")]
        public static extern cdULong CDGetDeviceCount([In] cdULong hEnum, [In, Out] ref cdULong pCount);
        /// <summary>
        /// The handle is passed by value, so the caller's variable still holds the old number after
        /// this call. Clearing it is left to the caller.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumDeviceRelease")]
        public static extern cdULong CDEnumDeviceRelease([In] cdULong hEnum);
        /// <summary>
        /// The source handle written into phSource is the hSource that most later calls in this
        /// class take. That includes CDCloseSource, the callback, property, volume, release,
        /// viewfinder and setting groups. pSourceInfo is passed by reference, so the struct is both
        /// sent and open to update.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDOpenSource")]
        public static extern cdULong CDOpenSource([In, Out] ref cdType.cdSourceInfo pSourceInfo, [In, Out] ref cdULong phSource);
        /// <summary>
        /// Takes the same handle value that CDOpenSource wrote into phSource.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDCloseSource")]
        public static extern cdULong CDCloseSource([In] cdULong hSource);
        /// <summary>
        /// pFunc is a delegate that is marshaled to a native function pointer. The marshaler does
        /// not keep the delegate alive, so the caller has to hold a reference to it, for example in
        /// a field, until the callback is unregistered. Otherwise the garbage collector can reclaim
        /// it while the SDK still holds the pointer. Context is forwarded as a raw 32-bit value.
        /// phFunc receives the registration handle.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDRegisterEventCallbackFunction")]
        public static extern cdULong CDRegisterEventCallbackFunction([In] cdULong hSource, [In] cdType.cdEventCallbackFunction pFunc, [In] cdULong Context, [In, Out] ref cdULong phFunc);
        /// <summary>
        /// Needs both the source handle and the hFunc value that CDRegisterEventCallbackFunction
        /// wrote, so a caller must keep both to undo a registration.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDUnregisterEventCallbackFunction")]
        public static extern cdULong CDUnregisterEventCallbackFunction([In] cdULong hSource, [In] cdULong hFunc);
        /// <summary>
        /// The handle written into phEnum feeds CDGetDevicePropertyCount and
        /// CDEnumDevicePropertyRelease below. Option is forwarded unchanged.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumDevicePropertyReset")]
        public static extern cdULong CDEnumDevicePropertyReset([In] cdULong hSource, [In] cdULong Option, [In, Out] ref cdULong phEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetDevicePropertyCount")]
        public static extern cdULong CDGetDevicePropertyCount([In] cdULong hEnum, [In, Out] ref cdULong pCount);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumDevicePropertyRelease")]
        public static extern cdULong CDEnumDevicePropertyRelease([In] cdULong hEnum);
        /// <summary>
        /// pBufSize and pBuf are raw pointers, so the marshaler copies and pins nothing. The caller
        /// must pass addresses that stay valid for the whole call, typically through fixed or
        /// stackalloc, and must compile with unsafe code enabled. CharSet.Auto only affects string
        /// parameters, and this signature has none.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, EntryPoint = "CDGetDevicePropertyData")]
        public static extern unsafe cdULong CDGetDevicePropertyData([In] cdULong hSource, [In] cdULong DevPropID, [In, Out] int* pBufSize, [In, Out] void* pBuf, [In] cdULong Option);
        /// <summary>
        /// CDLockUI and CDUnlockUI take only the source handle and return no token, so nothing in
        /// this class counts how many locks are outstanding.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDLockUI")]
        public static extern cdULong CDLockUI([In] cdULong hSource);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDUnlockUI")]
        public static extern cdULong CDUnlockUI([In] cdULong hSource);

        //-----------------------
        //for ストレージ操作
        //-----------------------
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumVolumeReset")]
        public static extern cdULong CDEnumVolumeReset([In] cdULong hSource, [In, Out] ref cdULong phEnum);
        /// <summary>
        /// Each call writes one volume handle into phVolume. That handle is the hVolume that
        /// CDGetVolumeName and CDGetVolumeInfo take.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumVolumeNext")]
        public static extern cdULong CDEnumVolumeNext([In] cdULong hEnum, [In, Out] ref cdULong phVolume);
        /// <summary>
        /// Writes the volume total for the enum handle obtained from CDEnumVolumeReset.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetVolumeCount")]
        public static extern cdULong CDGetVolumeCount([In] cdULong hEnum, [In, Out] ref cdULong pCount);
        /// <summary>
        /// Passes the enum handle by value; the caller's copy of it is left unchanged.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumVolumeRelease")]
        public static extern cdULong CDEnumVolumeRelease([In] cdULong hEnum);
        /// <summary>
        /// The SDK fills a char buffer of cdMAX_VOL (64) bytes, so the caller passes a StringBuilder
        /// of that capacity.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "CDGetVolumeName")]
        public static extern cdULong CDGetVolumeName([In] cdULong hVolume, [Out] System.Text.StringBuilder pVolName);
        /// <summary>
        /// cdVolumeInfo is filled in place through the ref parameter, so the caller's struct
        /// receives the result directly.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetVolumeInfo")]
        public static extern cdULong CDGetVolumeInfo([In] cdULong hVolume, [In, Out] ref cdType.cdVolumeInfo pVolInfo);
        /// <summary>
        /// hParent is a handle obtained earlier, such as a volume handle from CDEnumVolumeNext. The
        /// enum handle written into phEnum drives CDEnumItemNext, CDGetItemCount and
        /// CDEnumItemRelease.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumItemReset")]
        public static extern cdULong CDEnumItemReset([In] cdULong hParent, [In] cdULong Option, [In, Out] ref cdULong phEnum);
        /// <summary>
        /// Writes one item handle per call into phItem. That handle is the hItem that CDGetItemInfo
        /// and CDEnumImageItemReset take.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumItemNext")]
        public static extern cdULong CDEnumItemNext([In] cdULong hEnum, [In, Out] ref cdULong phItem);
        /// <summary>
        /// Same ref UInt32 pattern as the other Count calls: the total is written into the caller's
        /// variable.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetItemCount")]
        public static extern cdULong CDGetItemCount([In] cdULong hEnum, [In, Out] ref cdULong pCount);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumItemRelease")]
        public static extern cdULong CDEnumItemRelease([In] cdULong hEnum);
        /// <summary>
        /// The item's details come back by filling the caller's cdItemInfo in place.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetItemInfo")]
        public static extern cdULong CDGetItemInfo([In] cdULong hItem, [In, Out] ref cdType.cdItemInfo pItemInfo);
        /// <summary>
        /// Depth and Option are forwarded unchanged. The enum handle feeds CDEnumImageItemNext,
        /// whose phImage result is the hImgItem used by the open, close, get, delete and property
        /// calls below.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumImageItemReset")]
        public static extern cdULong CDEnumImageItemReset([In] cdULong hItem, [In] cdULong Depth, [In] cdULong Option, [In, Out] ref cdULong phEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumImageItemNext")]
        public static extern cdULong CDEnumImageItemNext([In] cdULong hEnum, [In, Out] ref cdULong phImage);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetImageItemCount")]
        public static extern cdULong CDGetImageItemCount([In] cdULong hEnum, [In, Out] ref cdULong pCount);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumImageItemRelease")]
        public static extern cdULong CDEnumImageItemRelease([In] cdULong hEnum);
        /// <summary>
        /// CDOpenImage and CDCloseImage are declared as a pair over one hImgItem. They return
        /// nothing but the cdULong result.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDOpenImage")]
        public static extern cdULong CDOpenImage([In] cdULong hImgItem);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDCloseImage")]
        public static extern cdULong CDCloseImage([In] cdULong hImgItem);
        /// <summary>
        /// CDGetThumbnail, CDGetPicture, CDGetMovie and CDGetSound share one shape: an image item
        /// handle goes in, and a data handle comes out through phImgData. That data handle is the
        /// hImgData that CDGetImageData takes.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetThumbnail")]
        public static extern cdULong CDGetThumbnail([In] cdULong hImgItem, [In, Out] ref cdULong phImgData);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetPicture")]
        public static extern cdULong CDGetPicture([In] cdULong hImgItem, [In, Out] ref cdULong phImgData);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetMovie")]
        public static extern cdULong CDGetMovie([In] cdULong hImgItem, [In, Out] ref cdULong phImgData);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetSound")]
        public static extern cdULong CDGetSound([In] cdULong hImgItem, [In, Out] ref cdULong phImgData);
        /// <summary>
        /// Needs the parent handle alongside the item, so a caller that wants to delete an item
        /// still has to hold the handle it enumerated that item from.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDDeleteImage")]
        public static extern cdULong CDDeleteImage([In] cdULong hParent, [In] cdULong hImgItem);
        /// <summary>
        /// pStgMediumDest is passed by reference, so the caller describes the destination and the
        /// SDK can write into it. The progress delegate has the same lifetime rule as the event
        /// callback: keep it referenced until the transfer is done. Context and ProgressOption are
        /// forwarded as raw 32-bit values.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetImageData")]
        public static extern cdULong CDGetImageData([In] cdULong hImgData, [In, Out] ref cdType.cdStgMedium pStgMediumDest, [In] cdType.cdProgressCallbackFunction pCallbackFunc, [In] cdULong Context, [In] cdULong ProgressOption);
        /// <summary>
        /// The enum handle written into phEnum is the one CDEnumImageItemPropertyRelease takes.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumImageItemPropertyReset")]
        public static extern cdULong CDEnumImageItemPropertyReset([In] cdULong hImgItem, [In, Out] ref cdULong phEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumImageItemPropertyRelease")]
        public static extern cdULong CDEnumImageItemPropertyRelease([In] cdULong hEnum);
        /// <summary>
        /// pBuf is a single ref UInt32, so the marshaler passes the address of one 4-byte slot.
        /// pBufSize is also by reference, so its value can be read back after the call.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetImageItemProperty")]
        public static extern cdULong CDGetImageItemProperty([In] cdULong hImgItem, [In] cdULong ImgPropID, [In, Out] ref cdULong pBufSize, [In, Out] ref cdULong pBuf);
        /// <summary>
        /// The release callback delegate must stay referenced by the caller at least until
        /// CDExitReleaseControl returns. That exit call takes only hSource and gets no handle that
        /// names the callback.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnterReleaseControl")]
        public static extern cdULong CDEnterReleaseControl([In] cdULong hSource, [In] cdType.cdReleaseEventCallbackFunction pFunc, [In] cdULong Context);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDExitReleaseControl")]
        public static extern cdULong CDExitReleaseControl([In] cdULong hSource);
        /// <summary>
        /// Kind is declared as a 16-bit value, unlike the 32-bit options elsewhere, so it is
        /// marshaled as UInt16.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDSelectReleaseDataKind")]
        public static extern cdULong CDSelectReleaseDataKind([In] cdULong hSource, [In] cdUShort Kind);

        //-----------------------
        //for compact-cameras viewfinder.
        //-----------------------
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDStartViewfinder")]
        public static extern cdULong CDStartViewfinder([In] cdULong hSource, [In] cdULong Format, [In] cdType.cdViewFinderCallbackFunction pFunc, [In] cdULong Context);
        /// <summary>
        /// Pairs with CDStartViewfinder above. The viewfinder callback delegate passed there is not
        /// rooted by the marshaled pointer, so the caller has to keep it alive at least until this
        /// call returns.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDTermViewfinder")]
        public static extern cdULong CDTermViewfinder([In] cdULong hSource);
        /// <summary>
        /// ActivateFlag is forwarded as a plain 32-bit value.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDActViewfinderAutoFunctions")]
        public static extern cdULong CDActViewfinderAutoFunctions([In] cdULong hSource, [In] cdULong ActivateFlag);

        //-----------------------
        //for release
        //-----------------------
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDRelease")]
        public static extern cdULong CDRelease([In] cdULong hSource, [In] cdUShort bSync, [In] cdType.cdProgressCallbackFunction pCallbackFunc, [In] cdULong Context, [In] cdULong ProgressOption, [In, Out] ref cdULong pNumData);
        /// <summary>
        /// pNumData, written by CDRelease above, is the only count this pair exposes. In CDRelease,
        /// bSync is a 16-bit value rather than a bool. Each call of CDGetReleasedData fills one
        /// cdReleaseImageInfo and one cdStgMedium through ref, and takes a progress delegate with
        /// the same lifetime rule as CDGetImageData.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetReleasedData")]
        public static extern cdULong CDGetReleasedData([In] cdULong hSource, [In] cdType.cdProgressCallbackFunction pCallbackFunc, [In] cdULong Context, [In] cdULong ProgressOption, [In, Out] ref cdType.cdReleaseImageInfo pInfo, [In, Out] ref cdType.cdStgMedium pStgMedium);
        //-----------------------
        //for シャッタを押す代わりに各機能を呼び出す
        //-----------------------
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetMaximumZoomPos")]
        public static extern cdULong CDGetMaximumZoomPos([In] cdULong hSource, [In, Out] ref cdULong pMaxZoomPos, [In, Out] ref cdULong pMaxOpticalZoomPos);
        /// <summary>
        /// CDGetMaximumZoomPos above and this call both return their results through ref UInt32
        /// slots; the maximum call fills two at once.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetZoomPos")]
        public static extern cdULong CDGetZoomPos([In] cdULong hSource, [In, Out] ref cdULong pZoomPos);
        /// <summary>
        /// The digital zoom magnification comes back as a cdURational struct filled in place, not
        /// as a single integer.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetDZoomMagnification")]
        public static extern cdULong CDGetDZoomMagnification([In] cdULong hSource, [In, Out] ref cdType.cdURational pDZoomMag);
        /// <summary>
        /// Takes the zoom position by value as a 32-bit number.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDSetZoomPos")]
        public static extern cdULong CDSetZoomPos([In] cdULong hSource, [In] cdULong ZoomPos);
        /// <summary>
        /// Set, Get and EnumNext for shooting mode all use the 16-bit cdUShort type, so a value
        /// read from CDEnumShootingModeNext can be passed to CDSetShootingMode unchanged.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDSetShootingMode")]
        public static extern cdULong CDSetShootingMode([In] cdULong hSource, [In] cdUShort ShootingMode);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetShootingMode")]
        public static extern cdULong CDGetShootingMode([In] cdULong hSource, [In, Out] ref cdUShort pShootingMode);
        /// <summary>
        /// The shooting-mode, exposure, Av, Tv, white-balance, AF-distance and flash groups from
        /// here on repeat one layout. Reset takes hSource and writes an enum handle. Next yields
        /// one value per call. Release and Count take that enum handle. Count is declared after
        /// Release in these groups, but declaration order is not a call order.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumShootingModeReset")]
        public static extern cdULong CDEnumShootingModeReset([In] cdULong hSource, [In, Out] ref cdULong phEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumShootingModeNext")]
        public static extern cdULong CDEnumShootingModeNext([In] cdULong hEnum, [In, Out] ref cdUShort pShootingMode);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumShootingModeRelease")]
        public static extern cdULong CDEnumShootingModeRelease([In] cdULong hEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetShootingModeCount")]
        public static extern cdULong CDGetShootingModeCount([In] cdULong hEnum, [In, Out] ref cdULong pCount);
        /// <summary>
        /// CDSetExposureComp takes the same 16-bit type that CDEnumExposureCompNext writes, so
        /// enumerated values can be passed back as they are.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDSetExposureComp")]
        public static extern cdULong CDSetExposureComp([In] cdULong hSource, [In] cdUShort ExpoComp);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetExposureComp")]
        public static extern cdULong CDGetExposureComp([In] cdULong hSource, [In, Out] ref cdUShort pExpoComp);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumExposureCompReset")]
        public static extern cdULong CDEnumExposureCompReset([In] cdULong hSource, [In, Out] ref cdULong phEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumExposureCompNext")]
        public static extern cdULong CDEnumExposureCompNext([In] cdULong hEnum, [In, Out] ref cdUShort pComp);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumExposureCompRelease")]
        public static extern cdULong CDEnumExposureCompRelease([In] cdULong hEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetExposureCompCount")]
        public static extern cdULong CDGetExposureCompCount([In] cdULong hEnum, [In, Out] ref cdULong pCount);
        /// <summary>
        /// The Av group uses the same 16-bit set, get and enumerate layout as shooting mode and
        /// exposure compensation.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDSetAvValue")]
        public static extern cdULong CDSetAvValue([In] cdULong hSource, [In] cdUShort Av);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetAvValue")]
        public static extern cdULong CDGetAvValue([In] cdULong hSource, [In, Out] ref cdUShort pAv);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumAvValueReset")]
        public static extern cdULong CDEnumAvValueReset([In] cdULong hSource, [In, Out] ref cdULong phEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumAvValueNext")]
        public static extern cdULong CDEnumAvValueNext([In] cdULong hEnum, [In, Out] ref cdUShort pAv);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumAvValueRelease")]
        public static extern cdULong CDEnumAvValueRelease([In] cdULong hEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetAvValueCount")]
        public static extern cdULong CDGetAvValueCount([In] cdULong hEnum, [In, Out] ref cdULong pCount);
        /// <summary>
        /// The Tv group mirrors the Av group, with one 16-bit value per Next call.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDSetTvValue")]
        public static extern cdULong CDSetTvValue([In] cdULong hSource, [In] cdUShort Tv);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetTvValue")]
        public static extern cdULong CDGetTvValue([In] cdULong hSource, [In, Out] ref cdUShort pTv);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumTvValueReset")]
        public static extern cdULong CDEnumTvValueReset([In] cdULong hSource, [In, Out] ref cdULong phEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumTvValueNext")]
        public static extern cdULong CDEnumTvValueNext([In] cdULong hEnum, [In, Out] ref cdUShort pTv);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumTvValueRelease")]
        public static extern cdULong CDEnumTvValueRelease([In] cdULong hEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetTvValueCount")]
        public static extern cdULong CDGetTvValueCount([In] cdULong hEnum, [In, Out] ref cdULong pCount);
        /// <summary>
        /// White-balance values are 16-bit on both the set and the enumerate side, so the types
        /// line up for a pass-through.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDSetWBSetting")]
        public static extern cdULong CDSetWBSetting([In] cdULong hSource, [In] cdUShort WhiteBalance);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetWBSetting")]
        public static extern cdULong CDGetWBSetting([In] cdULong hSource, [In, Out] ref cdUShort pWhiteBalance);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumWBSettingReset")]
        public static extern cdULong CDEnumWBSettingReset([In] cdULong hSource, [In, Out] ref cdULong phEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumWBSettingNext")]
        public static extern cdULong CDEnumWBSettingNext([In] cdULong hEnum, [In, Out] ref cdUShort pWBLightSrc);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumWBSettingRelease")]
        public static extern cdULong CDEnumWBSettingRelease([In] cdULong hEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetWBSettingCount")]
        public static extern cdULong CDGetWBSettingCount([In] cdULong hEnum, [In, Out] ref cdULong pCount);
        /// <summary>
        /// The AF distance group repeats the same Reset, Next, Release and Count shape over 16-bit
        /// values.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDSetAFDistanceSetting")]
        public static extern cdULong CDSetAFDistanceSetting([In] cdULong hSource, [In] cdUShort AFDistance);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetAFDistanceSetting")]
        public static extern cdULong CDGetAFDistanceSetting([In] cdULong hSource, [In, Out] ref cdUShort pAFDistance);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumAFDistanceSettingReset")]
        public static extern cdULong CDEnumAFDistanceSettingReset([In] cdULong hSource, [In, Out] ref cdULong phEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumAFDistanceSettingNext")]
        public static extern cdULong CDEnumAFDistanceSettingNext([In] cdULong hEnum, [In, Out] ref cdUShort pAFDistance);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumAFDistanceSettingRelease")]
        public static extern cdULong CDEnumAFDistanceSettingRelease([In] cdULong hEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetAFDistanceSettingCount")]
        public static extern cdULong CDGetAFDistanceSettingCount([In] cdULong hEnum, [In, Out] ref cdULong pCount);
        /// <summary>
        /// Set and Get handle mode and compensation together, but CDEnumFlashSettingNext yields
        /// only a mode per call. Enumerated values therefore cover only the first argument of
        /// CDSetFlashSetting.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDSetFlashSetting")]
        public static extern cdULong CDSetFlashSetting([In] cdULong hSource, [In] cdUShort Mode, [In] cdUShort Compensation);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetFlashSetting")]
        public static extern cdULong CDGetFlashSetting([In] cdULong hSource, [In, Out] ref cdUShort pMode, [In, Out] ref cdUShort pCompensation);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumFlashSettingReset")]
        public static extern cdULong CDEnumFlashSettingReset([In] cdULong hSource, [In, Out] ref cdULong phEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumFlashSettingNext")]
        public static extern cdULong CDEnumFlashSettingNext([In] cdULong hEnum, [In, Out] ref cdUShort pFlashMode);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumFlashSettingRelease")]
        public static extern cdULong CDEnumFlashSettingRelease([In] cdULong hEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetFlashSettingCount")]
        public static extern cdULong CDGetFlashSettingCount([In] cdULong hEnum, [In, Out] ref cdULong pCount);
        /// <summary>
        /// Next in this group fills a whole cdRelCamSettingStruct per call instead of a 16-bit
        /// value. The data calls below address a setting by SettingID rather than by enum handle.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumRelCamSettingReset")]
        public static extern cdULong CDEnumRelCamSettingReset([In] cdULong hSource, [In, Out] ref cdULong phEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumRelCamSettingNext")]
        public static extern cdULong CDEnumRelCamSettingNext([In] cdULong hEnum, [In, Out] ref cdType.cdRelCamSettingStruct pRelCamSettingStruct);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetRelCamSettingCount")]
        public static extern cdULong CDGetRelCamSettingCount([In] cdULong hEnum, [In, Out] ref cdULong pCount);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumRelCamSettingRelease")]
        public static extern cdULong CDEnumRelCamSettingRelease([In] cdULong hEnum);
        /// <summary>
        /// pBuf is a single ref UInt16, so the marshaler passes the address of one 2-byte slot.
        /// pBufSize is by reference here, but the Set call below takes BufSize by value.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetRelCamSettingData")]
        public static extern cdULong CDGetRelCamSettingData([In] cdULong hSource, [In] cdULong SettingID, [In, Out] ref cdULong pBufSize, [In, Out] ref cdUShort pBuf);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDSetRelCamSettingData")]
        public static extern cdULong CDSetRelCamSettingData([In] cdULong hSource, [In] cdULong SettingID, [In] cdULong BufSize, [In, Out] ref cdUShort pBuf);
        /// <summary>
        /// Reset writes a size into pBufSize alongside the enum handle, and
        /// CDEnumRelCamSettingDataNext asks for a BufSize with each call. Its pBuf is still
        /// declared as one ref UInt16.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumRelCamSettingDataReset")]
        public static extern cdULong CDEnumRelCamSettingDataReset([In] cdULong hSource, [In] cdULong SettingID, [In, Out] ref cdULong phEnum, [In, Out] ref cdULong pBufSize);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumRelCamSettingDataNext")]
        public static extern cdULong CDEnumRelCamSettingDataNext([In] cdULong hEnum, [In] cdULong BufSize, [In, Out] ref cdUShort pBuf);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumRelCamSettingDataRelease")]
        public static extern cdULong CDEnumRelCamSettingDataRelease([In] cdULong hEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetRelCamSettingDataCount")]
        public static extern cdULong CDGetRelCamSettingDataCount([In] cdULong hEnum, [In, Out] ref cdULong pCount);
        /// <summary>
        /// Quality and size are read as a pair of 16-bit values. The enumerate and set calls below
        /// handle the same pair.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetImageFormatAttribute")]
        public static extern cdULong CDGetImageFormatAttribute([In] cdULong hSource, [In, Out] ref cdUShort pQuality, [In, Out] ref cdUShort pSize);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumImageFormatAttributeReset")]
        public static extern cdULong CDEnumImageFormatAttributeReset([In] cdULong hSource, [In, Out] ref cdULong phEnum);
        /// <summary>
        /// Despite the name phEnum, the Release, Count and Next calls in this group take the handle
        /// by value. Only CDEnumImageFormatAttributeReset receives it through ref.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumImageFormatAttributeRelease")]
        public static extern cdULong CDEnumImageFormatAttributeRelease([In] cdULong phEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetImageFormatAttributeCount")]
        public static extern cdULong CDGetImageFormatAttributeCount([In] cdULong phEnum, [In, Out] ref cdULong pCount);
        /// <summary>
        /// Each call writes one quality and size pair. CDSetImageFormatAttribute takes both by
        /// value, even though its parameters carry pointer-style names.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumImageFormatAttributeNext")]
        public static extern cdULong CDEnumImageFormatAttributeNext([In] cdULong phEnum, [In, Out] ref cdUShort pQuality, [In, Out] ref cdUShort psize);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDSetImageFormatAttribute")]
        public static extern cdULong CDSetImageFormatAttribute([In] cdULong hSource, [In] cdUShort pQuality, [In] cdUShort psize);
        /// <summary>
        /// pOption is passed by value despite its name. The enum handle feeds
        /// CDEnumSupportedImageSizeNext, which fills one cdImageSizeSpec per call.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumSupportedImageSizeReset")]
        public static extern cdULong CDEnumSupportedImageSizeReset([In] cdULong hSource, [In] cdULong pOption, [In, Out] ref cdULong phEnum);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumSupportedImageSizeNext")]
        public static extern cdULong CDEnumSupportedImageSizeNext([In] cdULong phEnum, [In, Out] ref cdType.cdImageSizeSpec pSpec);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetSupportedImageSizeCount")]
        public static extern cdULong CDGetSupportedImageSizeCount([In] cdULong phEnum, [In, Out] ref cdULong pCount);
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDEnumSupportedImageSizeRelease")]
        public static extern cdULong CDEnumSupportedImageSizeRelease([In] cdULong phEnum);
        /// <summary>
        /// A bool with no MarshalAs attribute is marshaled as a 4-byte Win32 BOOL, so true reaches
        /// the native side as a nonzero 32-bit value.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDAFLock")]
        public static extern cdULong CDAFLock([In] cdULong hSource, [In] bool bLock);
        /// <summary>
        /// The number is written into the caller's 32-bit variable through ref, using the same
        /// pattern as the Count calls.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetNumAvailableShot")]
        public static extern cdULong CDGetNumAvailableShot([In] cdULong hSource, [In, Out] ref cdULong pNum);
        /// <summary>
        /// Uses the same cdStgMedium struct as CDGetImageData but takes no progress callback,
        /// context or option, so it has no delegate lifetime to manage.
        /// </summary>
        [DllImport(CDSDK_DLL, CallingConvention = CallingConvention.StdCall, EntryPoint = "CDGetImagePropertyPart")]
        public static extern cdULong CDGetImagePropertyPart([In] cdULong hImgItem, [In, Out] ref cdType.cdStgMedium pStgMedium);
    }
}
