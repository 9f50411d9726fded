// Stand-in for WibuCmNET, the .NET API of the WIBU CodeMeter runtime: a device driver that no package registry
// serves. Written from DongleContentProvider's calls alone. No box is attached at start; only a test's own call
// to Api.AttachBox attaches one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CodeMeter
{
    public enum CmAccessOption
    {
    }

    public enum CmGetBoxesOption
    {
    }

    public enum CmGetInfoOption
    {
    }

    public class CmAccess
    {
        [Flags]
        public enum Option
        {
        }

        public Option Ctrl { get; set; }
        public uint FirmCode { get; set; }
        public uint ProductCode { get; set; }
        public CmBoxInfo BoxInfo { get; set; }
    }

    public class CmAccess2
    {
        public CmAccess.Option Ctrl { get; set; }
    }

    public class CmBoxInfo
    {
        public int BoxMask { get; set; }
        public uint SerialNumber { get; set; }
    }

    public class CmEntryData
    {
        public uint Ctrl { get; set; }
        public byte[] Data { get; set; }
        public uint DataLen { get; set; }
    }

    /// <summary>
    ///  A handle to the runtime (no user text) or to one entry of a box.
    /// </summary>
    public class HCMSysEntry
    {
        internal string UserText { get; set; }
    }

    public class Api
    {
        private const uint UserDataTypeData = 1024;

        private static readonly List<(CmBoxInfo Info, (uint FirmCode, uint ProductCode, string UserText)[] Entries)>
            Boxes = new List<(CmBoxInfo, (uint, uint, string)[])>();

        /// <summary>
        /// Attaches a box with its entries; called by tests only.
        /// </summary>
        public static void AttachBox(int boxMask, uint serialNumber,
            params (uint FirmCode, uint ProductCode, string UserText)[] entries)
        {
            Boxes.Add((new CmBoxInfo { BoxMask = boxMask, SerialNumber = serialNumber }, entries));
        }

        /// <summary>
        /// This stub ignores its arguments and always returns a handle, while the CodeMeter runtime
        /// returns null when access fails.
        /// </summary>
        public HCMSysEntry CmAccess2(CmAccessOption option, CmAccess2 access)
        {
            return new HCMSysEntry();
        }

        public CmBoxInfo[] CmGetBoxes(HCMSysEntry session, CmGetBoxesOption option)
        {
            return Boxes.Select(box => box.Info).ToArray();
        }

        public HCMSysEntry CmAccess(CmAccessOption option, CmAccess access)
        {
            return Boxes.Where(box => box.Info.BoxMask == access.BoxInfo.BoxMask &&
                                      box.Info.SerialNumber == access.BoxInfo.SerialNumber)
                .SelectMany(box => box.Entries)
                .Where(entry => entry.FirmCode == access.FirmCode && entry.ProductCode == access.ProductCode)
                .Select(entry => new HCMSysEntry { UserText = entry.UserText })
                .FirstOrDefault();
        }

        public object CmGetInfo(HCMSysEntry entry, CmGetInfoOption option)
        {
            return new[]
            {
                new CmEntryData
                {
                    Ctrl = UserDataTypeData,
                    Data = Encoding.Unicode.GetBytes(entry.UserText),
                    DataLen = (uint)entry.UserText.Length
                }
            };
        }

        /// <summary>
        /// Does nothing in this stub; the CodeMeter runtime releases the handle.
        /// </summary>
        public void CmRelease(HCMSysEntry entry)
        {
        }
    }
}
