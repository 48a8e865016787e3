// Stand-in for DirectShow.NET's DirectShowLib-2005.dll, written from LANLERA's callers: only
// DsDevice.GetDevicesOfCat, DsDevice.Name and the two FilterCategory GUIDs. On Windows it lists
// the capture devices through the documented DirectShow System Device Enumerator.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    /// <summary>
    /// デバイスカテゴリの CLSID
    /// </summary>
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");   // CLSID_VideoInputDeviceCategory
        public static readonly Guid AudioInputDevice = new Guid("33D9A762-90C8-11D0-BD43-00A0C911CE86");   // CLSID_AudioInputDeviceCategory
    }

    /// <summary>
    /// カテゴリに登録されたデバイス
    /// </summary>
    public class DsDevice
    {
        private static readonly Guid SystemDeviceEnum = new Guid("62BE5D10-60EB-11D0-BD3B-00A0C911CE86");  // CLSID_SystemDeviceEnum
        private const int S_OK = 0;

        /// <summary>
        /// This stub copies only the friendly name and releases each moniker right away, unlike
        /// DirectShowLib, whose DsDevice also keeps the moniker in its Mon field so callers can
        /// bind to the device later.
        /// </summary>
        public string Name { get; private set; }

        private DsDevice(string name)
        {
            Name = name;
        }

        /// <summary>
        /// カテゴリに属するデバイスを列挙する。空のカテゴリ(S_FALSE)では空の配列を返す。
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            List<DsDevice> devices = new List<DsDevice>();
            ICreateDevEnum devEnum = (ICreateDevEnum)Activator.CreateInstance(Type.GetTypeFromCLSID(SystemDeviceEnum, true));
            IEnumMoniker monikers = null;
            try
            {
                int hr = devEnum.CreateClassEnumerator(ref category, out monikers, 0);
                Marshal.ThrowExceptionForHR(hr);
                if (hr != S_OK || monikers == null)
                {
                    return devices.ToArray();
                }

                IMoniker[] moniker = new IMoniker[1];
                while (monikers.Next(1, moniker, IntPtr.Zero) == S_OK)
                {
                    try
                    {
                        devices.Add(new DsDevice(ReadFriendlyName(moniker[0])));
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(moniker[0]);
                    }
                }
            }
            finally
            {
                if (monikers != null)
                {
                    Marshal.ReleaseComObject(monikers);
                }
                Marshal.ReleaseComObject(devEnum);
            }

            return devices.ToArray();
        }

        private static string ReadFriendlyName(IMoniker moniker)
        {
            Guid iid = typeof(IPropertyBag).GUID;
            object bag;
            moniker.BindToStorage(null, null, ref iid, out bag);
            try
            {
                object name;
                Marshal.ThrowExceptionForHR(((IPropertyBag)bag).Read("FriendlyName", out name, IntPtr.Zero));
                return (string)name;
            }
            finally
            {
                Marshal.ReleaseComObject(bag);
            }
        }
    }

    [ComImport, Guid("29840822-5B84-11D0-BD3B-00A0C911CE86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ICreateDevEnum
    {
        [PreserveSig]
        int CreateClassEnumerator([In] ref Guid clsidDeviceClass, out IEnumMoniker enumMoniker, [In] int flags);
    }

    [ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPropertyBag
    {
        [PreserveSig]
        int Read([In, MarshalAs(UnmanagedType.LPWStr)] string propName, [Out, MarshalAs(UnmanagedType.Struct)] out object value, [In] IntPtr errorLog);
    }
}
