/*
 * Declares .NET views of a COM component's objects: sequences, sequence tags, tag segments, mass
 * marks and their manager, ranges, and fragment ions. Because of ComImport, the runtime supplies
 * the implementation and forwards each call to the COM object. The three interfaces marked
 * InterfaceIsIDispatch are called by DispId. The interfaces without an InterfaceType attribute
 * default to dual, so calls from .NET also depend on the order in which members are declared.
 * Objects pass between these interfaces as COM interface pointers.
 */
using System;
using System.Runtime.InteropServices;
namespace RoverLibLib

{
	#region Dispatch Interface Declaration.
	#region IRoverSequence
	/// <summary>
	/// Dispatch interface for RoverSequence Class.
	/// </summary>
	[
	ComImport,
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
	Guid("14B9B333-4A97-43FD-8703-50799A9AEEB6")
	]
public interface IRoverSequence
	{
		/// <summary>
		/// Declared as IDispatch-only, so calls are dispatched by DispId and each DispId must match
		/// the server's. Changing an ID breaks calls on the existing component.
		/// </summary>
		[DispId(1)]
		int	Count{get;}
		/// <summary>
		/// The result comes back as a COM interface pointer, so the caller gets a live proxy to the
		/// server's object rather than a copy.
		/// </summary>
		[DispId(2)]
		[return:MarshalAs(UnmanagedType.Interface)]
		RoverAminoAcids Item(
					[In] int	idx);
		[DispId(3)]
		string	Sequence{get;}
		/// <summary>
		/// DispIds need not be consecutive (3 is followed by 6). Only the value on each declared
		/// member has to match the server.
		/// </summary>
		[DispId(6)]
		void AddBack(
					[MarshalAs(UnmanagedType.Interface)]
					RoverAminoAcids	subsequence);
		[DispId(11)]
		void	ApplyFixedMod(
					[MarshalAs(UnmanagedType.BStr)]string	Residues,
					[MarshalAs(UnmanagedType.BStr)]string Title,
					double	Delta);
		/// <summary>
		/// Residues and Title travel as BSTRs. The three numeric arguments are passed by value.
		/// </summary>
		[DispId(12)]
		void	AddVariableMod(
					[MarshalAs(UnmanagedType.BStr)] string	Residues,
					[MarshalAs(UnmanagedType.BStr)] string	Title,
					double	Delta,
					int		NLIndex,
					double	NeutralLoss);
		/// <summary>
		/// The MarshalAs sits on the getter's return value, because a property attribute would not
		/// govern how the result is marshaled.
		/// </summary>
		[DispId(13)]
		RoverSequence CompactSequence{
			[return: MarshalAs(UnmanagedType.Interface)]
			get;}
		/// <summary>
		/// Every argument is [In], so nothing written by the server flows back into these values.
		/// </summary>
		[DispId(15)]
		void	AddTerminal(
						[In] [MarshalAs(UnmanagedType.Interface)]
						RoverAminoAcids	IStdResidue,
                        [In] [MarshalAs(UnmanagedType.BStr)]string SeriesName,
                        [In] IonSeries	ionSerie,
						[In] double		TermMass);
	}
	#endregion
	#region IRoverSequenceTag
	/// <summary>
	/// Dispatch interface for RoverSequenceTag Class.
	/// </summary>
	[
	ComImport,
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
	Guid("39FD07F1-0A69-4D16-B78C-80EA34A6267C")
	]
public interface IRoverSequenceTag
	{
		[DispId(1)]
		double	StartMass{get;set;}
		[DispId(2)]
		double	EndMass{get;set;}
		/// <summary>
		/// The newVal sequence is handed over as an interface pointer, so the tag refers to the
		/// caller's sequence object.
		/// </summary>
		[DispId(4)]
		void	AddRight(
						[In][MarshalAs(UnmanagedType.Interface)]
							RoverSequence	newVal
						);
		[DispId(5)]
		bool	ErrorTag{get;set;}
		[DispId(6)]
		string SequenceTag{get;}
	}
	#endregion
	#region IRoverSeqTagSegment
	/// <summary>
	/// Dispatch interface for RoverSeqTagSegment Class.
	/// </summary>
	[
	ComImport,
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
	Guid("B5C67EFC-7F13-4447-9EB0-7FFD3DADF5C4")
	]
public interface IRoverSeqTagSegment
	{
		[DispId(1)]
		SegmentState State{get;set;}
		[DispId(3)]
		bool	CanExtend {get;set;}
		[DispId(4)]
		bool 	Extended {get;set;}
	}
	#endregion
	#region IRoverMassMark
	/// <summary>
	/// Dispatch interface for RoverMassMark Class.
	/// </summary>
	[
	ComImport,
	Guid("AF61637C-E356-4D77-98DC-BA8FF2C44F22")
	]
public interface IRoverMassMark
	{
		/// <summary>
		/// With no InterfaceType attribute this interface is dual. .NET binds these members by
		/// vtable slot in declaration order, so reordering them breaks calls even if the DispIds
		/// stay the same. Colors are exchanged as 32-bit unsigned values.
		/// </summary>
		[DispId(1)]
		uint ShapeColor{get;set;}
		[DispId(2)]
		uint BarColor{get;set;}
		[DispId(3)]
		MassMarkShapes Shape{get;set;}
		[DispId(4)]
		MassMarkBars Bar{get;set;}
		[DispId(5)]
		MassMarkOrientation Orientation{get;set;}
		[DispId(6)]
		float 	HeightShape{get;set;}
		[DispId(7)]
		float	HeightBar{get;set;}
		[DispId(8)]
		MassMarkHeightMode HeightModeShape{get;set;}
		[DispId(9)]
		MassMarkHeightMode HeightModeBar{get;set;}
		[DispId(10)]
		bool Show{get;set;}
		[DispId(11)]
		string Label{get;set;}
		[DispId(12)]
		string ToolTip{get;set;}
		[DispId(13)]
		double 	MZRatio{get;set;}
		[DispId(14)]
		int		Charge{get;set;}
	}
	#endregion
	#region IRoverMassMarkMgr
	/// <summary>
	/// Dispatch interface for IRoverMassMarkMgr.
	/// </summary>
	[
	ComImport,
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
	Guid("87CDCC0B-68E9-47A6-B309-9711C266CDBE")
	]
public interface IRoverMassMarkMgr
	{
		/// <summary>
		/// Takes a whole RoverMassMarks collection, which is filled through IRoverMassMarks.Add
		/// before it is passed here.
		/// </summary>
		[DispId(1)]
		void Add(
				[ In] [MarshalAs(UnmanagedType.Interface)]
				RoverMassMarks list);
		[DispId(5)]
		void DeleteAll();
	}
	#endregion
	#region IRoverMassMarks
	/// <summary>
	/// Dispatch interface for RoverMassMarks.
	/// </summary>
	[
	ComImport,
	Guid("633DFB86-83B7-4366-B6B5-1C670D93FC2A")
	]
public interface IRoverMassMarks
	{
		[DispId(1)]
		void Add(
				[In] [MarshalAs(UnmanagedType.Interface)]
				RoverMassMark mark);
	}
	#endregion
	#region IRoverRanges
	/// <summary>
	/// Dispatch interface for RoverRanges Class.
	/// </summary>
	[
	ComImport,
	Guid("70FBEB31-B195-4C78-978C-1D9078BAAD86")
	]
public interface IRoverRanges
	{
		/// <summary>
		/// The start, end and color values are passed by value.
		/// </summary>
		[DispId(1)]
		void AddRange(
					[In]double start,
					[In]double end,
					[In]uint color);
	}
	#endregion
	#region IRoverFragmentIon
	/// <summary>
	/// Dispatch interface for RoverFragmentIon Class.
	/// </summary>
	[
	ComImport,
	Guid("84770C48-CA4A-44CB-AD94-EBF1C9E18331")
	]
public interface IRoverFragmentIon
	{
		/// <summary>
		/// This interface is also dual. Each get and set accessor takes its own vtable slot, in the
		/// order shown.
		/// </summary>
		[DispId(1)]
		int Column
		{
			get;
			set;
		}

		[DispId(2)]
		string Description
		{
			// The explicit BStr applies only to the getter's return value. The setter uses the
			// default COM string marshaling, which is also BSTR.
			[return:MarshalAs(UnmanagedType.BStr)]
			get;
			set;
		}
		[DispId(3)]
		double mz
		{
			get;
			set;
		}
		[DispId(4)]
		int PeakID
		{
			get;
			set;
		}
		[DispId(5)]
		int IonType
		{
			get;
			set;
		}
		[DispId(6)]
		string ToolTip
		{
			[return:MarshalAs(UnmanagedType.BStr)]
			get;
			set;
		}

		[DispId(7)]
		double RealMz
		{
			get;
			set;
		}
	}
	#endregion
	#endregion
}
