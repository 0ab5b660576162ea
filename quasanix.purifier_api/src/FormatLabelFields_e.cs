using System;

namespace quasanix.purifier_api
{
    /// <summary>
    /// The fields a scan label can carry, one bit each, so that the fields a data format uses can
    /// be combined into one mask (see MdroExtensionMethods.GetLabelFields).
    /// </summary>
    [Flags]
    public enum FormatLabelFields_e : uint
    {
        Period = 0x1,
        Cycle = 0x2,
        Experiment = 0x4,
        Function = 0x8,
        Index = 0x10,
        Event = 0x20,
        Segment = 0x40,
        ScanNumber = 0x80,
        Well = 0x100,
        Frame = 0x200,
        Precursor = 0x400,
    }
}
