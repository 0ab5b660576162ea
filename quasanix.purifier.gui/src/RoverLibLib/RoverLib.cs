/*
 * Declares the managed views of a component's COM interfaces for amino-acid collections, Denovo
 * combs, deltas and solutions, digest entries and lists, and fragments. No interface here has a
 * managed implementation. ComImport with a Guid turns every call into a COM call on an object that
 * answers that interface ID. TypeIdentifier lets the runtime treat each declaration as the same
 * type as any other declaration carrying the same GUID. Collection-like interfaces take entries
 * one at a time through Add methods, and the glue interfaces tie a list, solution or fragment to
 * colors, tolerances, masses and charges.
 */
namespace RoverLibLib {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Exposes a counted collection: Count gives the number of entries, Item fetches one by index
    /// and Add appends one. Whether the first index is zero or one is decided by the component, not
    /// by this declaration.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("17D5CDCA-7C57-49C5-8E21-FAE593E37DF1")]
    [TypeIdentifierAttribute()]
    public interface IRoverAminoAcids {
        
        /// <summary>
        /// Late-bound IDispatch callers find a member by its DispId. A property's getter and setter
        /// share one ID. IDs need not be contiguous, as Item's 2 followed by Add's 4 shows.
        /// Changing an ID breaks every dispatch call that uses it.
        /// </summary>
        [DispIdAttribute(1)]
        int Count {
            [DispIdAttribute(1)]
            get;
        }
        
        /// <summary>
        /// The result is marshalled as an interface pointer of the declared type, so the caller
        /// receives a runtime callable wrapper around the component's object.
        /// </summary>
        [DispIdAttribute(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        RoverAminoAcid Item([InAttribute()] int idx);
        
        [DispIdAttribute(4)]
        void Add([InAttribute()] [MarshalAs(UnmanagedType.Interface)] RoverAminoAcid Amino);
    }
    
    /// <summary>
    /// Pairs a sequence with the peaks that support it. Each AddPeak call records one peak as an
    /// ID, an ion and a peak value.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("5E007F79-BA0B-49C0-87AF-4D31259BB25F")]
    [TypeIdentifierAttribute()]
    public interface IRoverDenovoComb {
        
        /// <summary>
        /// For a COM interface, declaration order maps to vtable slots and must match the
        /// component's. Moving Sequence below AddPeak, or inserting a member between them, would
        /// make calls land on the wrong method.
        /// </summary>
        [DispIdAttribute(1)]
        RoverSequence Sequence {
            [DispIdAttribute(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispIdAttribute(1)]
            [param: InAttribute()]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }
        
        [DispIdAttribute(3)]
        void AddPeak(int PeakID, int Ion, double peakMZ);
    }
    
    /// <summary>
    /// Gathers deltas one per AddDelta call and reads them back by position through Count, the
    /// PeakID indexer, get_Delta and get_IonID.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("AA5C60F0-E2B6-464C-A9A6-003AF17D008B")]
    [TypeIdentifierAttribute()]
    public interface IRoverDenovoDeltas {
        
        [DispIdAttribute(1)]
        void AddDelta([InAttribute()] int PeakID, double Delta, int IonID);
        
        [DispIdAttribute(2)]
        int Count {
            [DispIdAttribute(2)]
            get;
        }
        
        /// <summary>
        /// C# allows only one indexer per type, so this one is exposed to COM under the name
        /// PeakID. The expression deltas[i] calls the PeakID getter with i.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerNameAttribute("PeakID")]
        [DispIdAttribute(3)]
        int this[[InAttribute()] int Index] {
            [DispIdAttribute(3)]
            get;
        }
        
        /// <summary>
        /// Delta and IonID take an index like PeakID does, but C# cannot declare further named
        /// indexed properties. Their getters therefore appear as get_ methods marked SpecialName,
        /// and callers invoke get_Delta(i) directly. Keep their order after the indexer, since the
        /// vtable slots follow declaration order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispIdAttribute(4)]
        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        double get_Delta([InAttribute()] int Index);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispIdAttribute(5)]
        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        int get_IonID([InAttribute()] int Index);
    }
    
    /// <summary>
    /// Bundles a Denovo solution with the settings used to show and check it: terminal colors,
    /// fragment tolerance, parent mass, precursor charge and the deltas.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("78E2893A-130F-4C49-9928-EF416461A77F")]
    [TypeIdentifierAttribute()]
    public interface IRoverDenovoGlue {
        
        [DispIdAttribute(1)]
        RoverDenovoSolution DenovoSolution {
            [DispIdAttribute(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispIdAttribute(1)]
            [param: InAttribute()]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }
        
        /// <summary>
        /// Colors travel as unsigned 32-bit values, and their bit layout is whatever the component
        /// expects.
        /// </summary>
        [DispIdAttribute(2)]
        uint NTermColor {
            [DispIdAttribute(2)]
            get;
            [DispIdAttribute(2)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(3)]
        uint CTermColor {
            [DispIdAttribute(3)]
            get;
            [DispIdAttribute(3)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(4)]
        RoverTolerance FragTolerance {
            [DispIdAttribute(4)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispIdAttribute(4)]
            [param: InAttribute()]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }
        
        [DispIdAttribute(5)]
        double ParentMass {
            [DispIdAttribute(5)]
            get;
            [DispIdAttribute(5)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(6)]
        int PrecursorCharge {
            [DispIdAttribute(6)]
            get;
            [DispIdAttribute(6)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(7)]
        RoverDenovoDeltas Deltas {
            [DispIdAttribute(7)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispIdAttribute(7)]
            [param: InAttribute()]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }
    }
    
    /// <summary>
    /// Holds two comb series, one for each terminus, each paired with its own terminal charge, plus
    /// an integer score.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("C7B69D82-D97D-40CE-BD8D-C3498F50279D")]
    [TypeIdentifierAttribute()]
    public interface IRoverDenovoSolution {
        
        [DispIdAttribute(1)]
        RoverDenovoCombs CSeries {
            [DispIdAttribute(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispIdAttribute(1)]
            [param: InAttribute()]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }
        
        [DispIdAttribute(2)]
        RoverDenovoCombs NSeries {
            [DispIdAttribute(2)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispIdAttribute(2)]
            [param: InAttribute()]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }
        
        [DispIdAttribute(3)]
        int NTermCharge {
            [DispIdAttribute(3)]
            get;
            [DispIdAttribute(3)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(4)]
        int CTermCharge {
            [DispIdAttribute(4)]
            get;
            [DispIdAttribute(4)]
            [param: InAttribute()]
            set;
        }
        
        /// <summary>
        /// Score keeps DispId 7 even though no member of this interface uses 5 or 6, and dispatch
        /// callers depend on that exact number.
        /// </summary>
        [DispIdAttribute(7)]
        int Score {
            [DispIdAttribute(7)]
            get;
            [DispIdAttribute(7)]
            [param: InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Describes one digest peptide: its residue range, sequence, calculated mass, charge,
    /// accession, MissesCleavages count, linked peak ID and MoverZ. AddVarModification attaches one
    /// modification string per call.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("56265629-E228-497A-BD6F-570CC9A2A1BB")]
    [TypeIdentifierAttribute()]
    public interface IRoverDigestEntry {
        
        [DispIdAttribute(1)]
        int StartResidue {
            [DispIdAttribute(1)]
            get;
            [DispIdAttribute(1)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(2)]
        int EndResidue {
            [DispIdAttribute(2)]
            get;
            [DispIdAttribute(2)]
            [param: InAttribute()]
            set;
        }
        
        /// <summary>
        /// Strings cross as COM BSTRs. The interop marshaller converts them, so callers pass and
        /// receive ordinary .NET strings.
        /// </summary>
        [DispIdAttribute(3)]
        string Sequence {
            [DispIdAttribute(3)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispIdAttribute(3)]
            [param: InAttribute()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        [DispIdAttribute(4)]
        double CalculatedMr {
            [DispIdAttribute(4)]
            get;
            [DispIdAttribute(4)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(5)]
        int Charge {
            [DispIdAttribute(5)]
            get;
            [DispIdAttribute(5)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(6)]
        string Accession {
            [DispIdAttribute(6)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispIdAttribute(6)]
            [param: InAttribute()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        [DispIdAttribute(7)]
        int MissesCleavages {
            [DispIdAttribute(7)]
            get;
            [DispIdAttribute(7)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(8)]
        int PeakID {
            [DispIdAttribute(8)]
            get;
            [DispIdAttribute(8)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(9)]
        double MoverZ {
            [DispIdAttribute(9)]
            get;
            [DispIdAttribute(9)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(10)]
        void AddVarModification([InAttribute()] [MarshalAs(UnmanagedType.BStr)] string varMod);
    }
    
    /// <summary>
    /// Links a digest list to the colors used for its peaks and lines.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("23E3351E-426A-4BF7-9C56-CD4026AEBC33")]
    [TypeIdentifierAttribute()]
    public interface IRoverDigestGlue {
        
        [DispIdAttribute(1)]
        RoverDigestList DigestList {
            [DispIdAttribute(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispIdAttribute(1)]
            [param: InAttribute()]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }
        
        [DispIdAttribute(2)]
        uint PeakColor {
            [DispIdAttribute(2)]
            get;
            [DispIdAttribute(2)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(3)]
        uint LineColor {
            [DispIdAttribute(3)]
            get;
            [DispIdAttribute(3)]
            [param: InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// The only member is Add, so entries can be appended but not read back or removed through this
    /// declaration.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("E4E5821D-12C6-4CFE-AB74-D85B926EF9FE")]
    [TypeIdentifierAttribute()]
    public interface IRoverDigestList {
        
        [DispIdAttribute(1)]
        void Add([InAttribute()] [MarshalAs(UnmanagedType.Interface)] RoverDigestEntry digestEntry);
    }
    
    /// <summary>
    /// Keeps a set of digest glue objects. To replace the set, call RemoveAll and then
    /// AddDigestGlue once for each new glue.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("1E3D1909-9E53-4377-AAE2-82B1ABFE65DD")]
    [TypeIdentifierAttribute()]
    public interface IRoverDigestMgr {
        
        [DispIdAttribute(1)]
        void AddDigestGlue([MarshalAs(UnmanagedType.Interface)] RoverDigestGlue digest);
        
        [DispIdAttribute(2)]
        void RemoveAll();
    }
    
    /// <summary>
    /// Holds a sequence, its C-terminal and N-terminal fragment lines, and the two terminal
    /// boundary values.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("709C57EC-3BB5-4D55-AEFC-7B6A9C5E5C64")]
    [TypeIdentifierAttribute()]
    public interface IRoverFragment {
        
        /// <summary>
        /// Unlike IRoverDenovoComb.Sequence, this property is typed object and marshalled as a bare
        /// IUnknown. Any COM object can be stored, and callers must cast what they read back to the
        /// interface they need.
        /// </summary>
        [DispIdAttribute(1)]
        object Sequence {
            [DispIdAttribute(1)]
            [return: MarshalAs(UnmanagedType.IUnknown)]
            get;
            [DispIdAttribute(1)]
            [param: InAttribute()]
            [param: MarshalAs(UnmanagedType.IUnknown)]
            set;
        }
        
        /// <summary>
        /// The fragment lines are get-only, so callers fill the line objects they receive rather
        /// than replacing them.
        /// </summary>
        [DispIdAttribute(2)]
        RoverFragmentLine CFragments {
            [DispIdAttribute(2)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        [DispIdAttribute(3)]
        RoverFragmentLine NFragments {
            [DispIdAttribute(3)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        [DispIdAttribute(4)]
        double CTermStart {
            [DispIdAttribute(4)]
            get;
            [DispIdAttribute(4)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(5)]
        double NTermEnd {
            [DispIdAttribute(5)]
            get;
            [DispIdAttribute(5)]
            [param: InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Carries a fragment together with its terminal colors and charges, the precursor mass and the
    /// fragment tolerance.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("6A05839A-BC50-419A-92FC-68E768189FD2")]
    [TypeIdentifierAttribute()]
    public interface IRoverFragmentGlue {
        
        /// <summary>
        /// NTermColor is DispId 1 here but 2 in IRoverDenovoGlue. Dispatch IDs are scoped to each
        /// interface, so a matching name does not mean a matching ID.
        /// </summary>
        [DispIdAttribute(1)]
        uint NTermColor {
            [DispIdAttribute(1)]
            get;
            [DispIdAttribute(1)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(2)]
        uint CTermColor {
            [DispIdAttribute(2)]
            get;
            [DispIdAttribute(2)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(3)]
        int CTermCharge {
            [DispIdAttribute(3)]
            get;
            [DispIdAttribute(3)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(4)]
        int NTermCharge {
            [DispIdAttribute(4)]
            get;
            [DispIdAttribute(4)]
            [param: InAttribute()]
            set;
        }
        
        [DispIdAttribute(5)]
        RoverFragment Fragment {
            [DispIdAttribute(5)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispIdAttribute(5)]
            [param: InAttribute()]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }
        
        [DispIdAttribute(6)]
        double PrecursorMr {
            [DispIdAttribute(6)]
            get;
            [DispIdAttribute(6)]
            [param: InAttribute()]
            set;
        }
        
        /// <summary>
        /// The tolerance is passed as an interface pointer. Setting it stores a reference to the
        /// caller's tolerance object, not a snapshot of its values.
        /// </summary>
        [DispIdAttribute(7)]
        RoverTolerance FragmentTolerance {
            [DispIdAttribute(7)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispIdAttribute(7)]
            [param: InAttribute()]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }
    }
}
