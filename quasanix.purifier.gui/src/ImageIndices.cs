namespace quasanix.purifier.gui
{
    // Indices of the icons in the image strips of Properties.Resources (loaded through
    // Utilities/WpfImageStrip): 32 icons to a strip, 64 in the tree strip.

    /// <summary>Icons of the spectrum view commands in the scan strips (scan16normal).</summary>
    public enum ScanView16ImageIndices { Home, PlusY, MinusY, Back, Range, LockRange }

    /// <summary>Icons of the spectrum view commands in the scan strips (scan24normal).</summary>
    public enum ScanView24ImageIndices { Home, PlusY, MinusY, Back, Range, LockRange }

    /// <summary>Icons in the standard strip (standard16hot).</summary>
    public enum Standard16ImageIndexs { NewDocument = 0 }

    /// <summary>Icons in the standard strip (standard24hot).</summary>
    public enum Standard24ImageIndexs { NewDocument = 0 }

    /// <summary>Further icons in the standard strip (standard16hot).</summary>
    public enum Standard16ImagesEnum { Help2Color = 8 }

    /// <summary>Further icons in the standard strip (standard24hot).</summary>
    public enum Standard24ImagesEnum { Help2Color = 8 }

    /// <summary>Icons in the peak strips.</summary>
    public enum Peaks16 { Mascot = 4 }

    /// <summary>Icons of the tree nodes (tree16white); the first indices belong to PurifierNode.ImageIds.</summary>
    public enum TreeImages { MSIcon = 8, MSMSIcon, MZOMSIcon, NGMSMSIcon, NLMSMSIcon, SIMIcon, IMSCalIcon }

    /// <summary>Icons of peak list tree nodes (tree16white).</summary>
    public enum ImageId_e { knowncomponent = 16, mascot }

    /// <summary>Icons of the de novo nodes and menus (tree16white).</summary>
    public enum Trees16 { DeNovo = 18 }

    /// <summary>
    /// Icons of the processing commands in the scan strips.
    /// </summary>
    public static class System_Drawing_ScanView
    {
        public static class ScanViewControl
        {
            public enum ScanViewIcons
            {
                ScanView16NormalIndex_ProcessScan = 7,
                ScanView16NormalIndex_ProcessRange,
                ScanView16NormalIndex_ProcessAll,
                ScanView16NormalIndex_EditProcessingOpts,
                ScanView24NormalIndex_ProcessScan = 7,
                ScanView24NormalIndex_ProcessRange,
                ScanView24NormalIndex_ProcessAll,
                ScanView24NormalIndex_EditProcessingOpts
            }
        }
    }
}
