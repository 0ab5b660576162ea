// Stand-in for DevExpress.Data, DevExpress.Utils and DevExpress.XtraGrid: the enums the desktop program names.
namespace DevExpress.Utils
{
	public enum DefaultBoolean { True, False, Default }
}
namespace DevExpress.Data
{
	public enum UnboundColumnType { Bound, Boolean }
	public enum ColumnSortOrder { None, Ascending, Descending }
}
namespace DevExpress.Data.Async
{
	/// <summary>Stand-in placeholder: the desktop program only names this namespace in a using.</summary>
	public class AsyncListServerCore { }
}
namespace DevExpress.XtraGrid
{
	public enum ColumnSortMode { Default, Value, DisplayText, Custom }
}
namespace DevExpress.XtraPrinting
{
	/// <summary>Stand-in placeholder: the desktop program only names this namespace in a using.</summary>
	public class PrintingSystem { }
}
namespace DevExpress.Utils.Serializing
{
	using System;
	public enum XtraSerializationVisibility { Hidden, Visible, Collection, Content }
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
	public class XtraSerializablePropertyAttribute : Attribute
	{
		public XtraSerializablePropertyAttribute() { }
		public XtraSerializablePropertyAttribute(XtraSerializationVisibility visibility) { Visibility = visibility; }
		public XtraSerializablePropertyAttribute(XtraSerializationVisibility visibility, bool useCreateItem) : this(visibility) { }
		public XtraSerializablePropertyAttribute(XtraSerializationVisibility visibility, bool useCreateItem, bool useFindItem, bool clearCollection) : this(visibility) { }
		public XtraSerializationVisibility Visibility { get; private set; }
	}
}
