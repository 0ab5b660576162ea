/*
 * Gives a class a bag of named, loosely typed values backed by an ExpandoObject viewed as an
 * IDictionary<string, object>, with a change event raised when a value is added, altered or
 * deleted. The store is created lazily through FieldStore, and every query goes through it, so
 * even a read such as IsDynamicFieldPresent creates an empty store. Typed reads succeed only when
 * the stored object's runtime type is the requested type or derives from it. DynamicFieldsImpl is
 * the concrete type returned by both factory paths, and DynamicFieldNames lists shared key names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;

namespace quasanix.purifier_api.Utils
{

    public abstract class DynamicFields : IDynamicFields
    {
        /// <summary>
        /// Raised with this object and the field name after a set that changed the value, or after
        /// a delete that removed the entry.
        /// </summary>
        public event DynamicPropertyChangedHandler DynamicPropertyChanged;

        private object fieldStore_ = null;
        public object FieldStore
        {
            get
            {
                if (fieldStore_ == null)
                {
                    fieldStore_ = new ExpandoObject();
                }
                return fieldStore_;
            }
        }
    
        public DynamicFields() { }

        public void ClearDynamicFields()
        {
            // Skips work when no store exists yet, so an unused object is not allocated just to be
            // cleared; the next access creates a fresh empty store.
            if (fieldStore_ != null)
            {
                (FieldStore as IDictionary<string, object>).Clear();
                fieldStore_ = null;
            }
        }
        public void SetDynamicFieldValue<T>(string name, T value)
        {
            bool valuesAreDifferent = false;
            // The old value is read and compared only when there are subscribers, so without them
            // the set is a plain dictionary write.
            if (DynamicPropertyChanged != null)
            {
                if (IsDynamicFieldPresent(name))
                {
                    // Reads the old value as T, which yields default(T) when the stored object is
                    // of another type.
                    T oldvalue = GetDynamicFieldValue<T>(name);
                    
                    //Properly handle value equalities even when one of them is null
                    if ((oldvalue == null && value != null) ||
                        (value == null && oldvalue != null) ||
                        (oldvalue != null && value != null && !oldvalue.Equals(value)))
                        valuesAreDifferent = true;
                }
                else
                    valuesAreDifferent = true;
            }
            
            (this.FieldStore as IDictionary<string, object>)[name] = value;
            // Raised after the store is updated, so handlers already see the new value.
            if (valuesAreDifferent && DynamicPropertyChanged != null)
                DynamicPropertyChanged(this, name);
        }

        /// <summary>
        /// Returns null when the name is absent, otherwise the result of Remove; the event fires
        /// only for a true removal.
        /// </summary>
        public bool? DeleteDynamicField(string name) 
        {
            bool? result = null;
            if (IsDynamicFieldPresent(name))
            {
                result = (this.FieldStore as IDictionary<string, object>).Remove(name);
                if ((result == true) && DynamicPropertyChanged != null)
                    DynamicPropertyChanged(this, name);
            }
            return result;
        }

        /// <summary>
        /// Leaves result untouched and returns false when the name is missing, the value is null or
        /// the type does not match; a List&lt;int&gt; asked for as IList&lt;int&gt; is rejected
        /// because IsSubclassOf does not consider interfaces.
        /// </summary>
        public bool GetDynamicFieldValue<T>(string name, ref T result)
        {
            if (IsDynamicFieldPresent(name) && 
                (this.FieldStore as IDictionary<string, object>)[name] != null &&
                ((this.FieldStore as IDictionary<string, object>)[name].GetType() == typeof(T) ||
                 (this.FieldStore as IDictionary<string, object>)[name].GetType().IsSubclassOf(typeof(T))))
            {
                result = (T)(this.FieldStore as IDictionary<string, object>)[name];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Goes through FieldStore, so this check creates the store if none exists.
        /// </summary>
        public bool IsDynamicFieldPresent(string name)
        {
            return ((this.FieldStore as IDictionary<string, object>).ContainsKey(name));
        }

        /// <summary>
        /// A field holding null reports false with type null, the same as a missing field.
        /// </summary>
        public bool GetDynamicFieldType(string name, out Type type)
        {
            type = null;
            if (IsDynamicFieldPresent(name) && (this.FieldStore as IDictionary<string, object>)[name] != null)
                type = (this.FieldStore as IDictionary<string, object>)[name].GetType();

            return (type != null);
        }

        public IEnumerable<string> GetDynamicFieldNames()
        {
            // Returns the store's live key collection rather than a copy.
            return (this.FieldStore as IDictionary<string, object>).Keys;
        }

        /// <summary>
        /// Same type rule as the ref overload, but a missing name or mismatched type gives
        /// default(T), so for int a stored 0 cannot be told apart from an absent field; the ref
        /// overload's return value can.
        /// </summary>
        public T GetDynamicFieldValue<T>(string name)
        {
            if (IsDynamicFieldPresent(name) &&
                (this.FieldStore as IDictionary<string, object>)[name] != null &&
                ((this.FieldStore as IDictionary<string, object>)[name].GetType() == typeof(T) ||
                (this.FieldStore as IDictionary<string, object>)[name].GetType().IsSubclassOf(typeof(T))))
            {
                return (T)(this.FieldStore as IDictionary<string, object>)[name];
            }
            return default(T);
        }

        /// <summary>
        /// Drops every subscriber at once; reachable from derived classes and from the same
        /// assembly.
        /// </summary>
        protected internal void ClearDynamicPropertyChanged()
        {
            DynamicPropertyChanged = null;
        }

        /// <summary>
        /// Same as DynamicFieldsFactory.CreateDynamicFields: both return a fresh DynamicFieldsImpl
        /// with no fields and no subscribers.
        /// </summary>
        public static IDynamicFields GetDynamicFieldsObject()
        {
            return new DynamicFieldsImpl();
        }
    }
    
    internal sealed class DynamicFieldsImpl : DynamicFields
    {
        /// <summary>
        /// The internal constructor keeps outside code on the factory methods.
        /// </summary>
        internal DynamicFieldsImpl() : base() { }
    }

    public static class DynamicFieldsFactory
    {
        public static IDynamicFields CreateDynamicFields()
        {
            return new DynamicFieldsImpl();
        }
    }

    /// <summary>
    /// Provides standard varaible names to store objects within IDynamicFields
    /// </summary>
    public static class DynamicFieldNames
    {
        public static readonly String SRMPRESENT = "srm.present";
        public static readonly String STARTSCAN = "startScan";
        public static readonly String ENDSCAN = "endScan";
        /// <summary>
        /// Holds a {0} placeholder, to be filled with string.Format before use as a key.
        /// </summary>
        public static readonly String RESULTFILEPATH_X = "ResultFilePath{0}";
        public static readonly String QUERYTOINDEX = "QueryToIndex";
        public static readonly String INDEXTOQUERY = "IndexToQuery";
        public static readonly String TYPECLASS = "TypeClass";
        public static readonly String EXPERIMENTTYPE = "ExperimentType";
        public static readonly String SCANLOOKUPID = "ScanLookupId";
        public static readonly String SCANDESCRIPTION = "ScanDescription";
        public static readonly String CURRENTPEAKLIST = "CurrentPeakList";
        public static readonly String ISLOADQUANT = "IsLoadQuant";
        public static readonly String DENOVOPROJECTSCOMPLETED = "DenovoProjectsCompleted";
        public static readonly String TASKID = "taskId";
        public static readonly String SRCHNODE = "srchNode";
        public static readonly String DOCUMENT = "document";
        public static readonly String PRIORITY = "priority";
        public static readonly String COMPLETEDSEARCHES = "completed_searches";
        public static readonly String CURRENTPROJECTPEAKLIST = "current_project_peaklist";
        public static readonly String MS1QUANTRANGES = "ms1quantranges";
        public static readonly String SUPPRESSCLEARQUANTXICS = "SuppressClearQuantXICs";
        public static readonly String UPDATEDQUANTMETHOD = "UpdatedQuantMethod";
        public static readonly String BEENDISPLAYED = "BeenDisplayed";
        public static readonly String SILENT = "Silent";
        public static readonly String OLDQUANTMETHOD = "OldQuantMethod";
        public static readonly String OLDQUANTCDB = "OldQuantCDB";
        public static readonly String OLDQUANTCACHE = "OldQuantCache";
        public static readonly String SKIPLFQTIMEALIGN = "SkipLFQTimeAlign";
    }
}
