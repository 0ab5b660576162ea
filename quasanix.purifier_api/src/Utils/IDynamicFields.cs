using System;
using System.Collections.Generic;

namespace quasanix.purifier_api.Utils
{
    /// <summary>
    /// Provides an interface for defining dynamically created properties on classes that implement the interface.
    /// </summary>
    public interface IDynamicFields
    {
        /// <summary>
        /// Adds or updates a dynamic field property value.
        /// </summary>
        /// <typeparam name="T">The type of dynamic field property.</typeparam>
        /// <param name="name">Property name.</param>
        /// <param name="value">Property value.</param>
        void SetDynamicFieldValue<T>(string name, T value);

        /// <summary>
        /// Deletes dynamic property with specified name of the instance.
        /// </summary>
        /// <param name="name">Dynamic property name.</param>
        /// <returns>Null if operation failed due to absence of property to delete; true or fasle it the field 
        /// was deleted or notdeleted correspondingly.</returns>
        bool? DeleteDynamicField(string name);

        /// <summary>
        /// Retrieves dynamic field property value.
        /// </summary>
        /// <typeparam name="T">Dynamic property type.</typeparam>
        /// <param name="name">Dynamic property name.</param>
        /// <param name="result">Dynamic property value.</param>
        /// <returns>Returns false if dynamic field is not present or out of type name; otherwise true.</returns>
        bool GetDynamicFieldValue<T>(string name, ref T result);

        /// <summary>
        /// Retrieves dynamic field property value.
        /// </summary>
        /// <typeparam name="T">Dynamic property type.</typeparam>
        /// <param name="name">Dynamic property name.</param>
        /// <returns>Dynamic property value converted to a statically specified type.</returns>
        T GetDynamicFieldValue<T>(string name);

        /// <summary>
        /// Indicates whether dynamic field property with the specified name present in the instance.
        /// </summary>
        /// <param name="name">Dynamic property name.</param>
        /// <returns>True if property is present; otherwise false.</returns>
        bool IsDynamicFieldPresent(string name);

        /// <summary>
        /// Retrieves type of dynamic field property value converted to string.
        /// </summary>
        /// <param name="name">Dynamic field property name.</param>
        /// <param name="type">Dynamic field property type.</param>
        /// <returns>True if property is present; otherwise false.</returns>
        bool GetDynamicFieldType(string name, out Type type);

        /// <summary>
        /// Gets list of names of dynamic field properties
        /// </summary>
        /// <returns>Enumerable list of dynamic field property names.</returns>
        IEnumerable<string> GetDynamicFieldNames();

        /// <summary>
        /// Cleans the collection of dynamic field properties
        /// </summary>
        void ClearDynamicFields();

        /// <summary>
        /// This event is mimicing dependency property change logic for dynamic fields creators. 
        /// Dynamic field collection in this form have more limited implementation 
        /// then DependencyProperties but can be helpfull if CLR property with similar set of 
        /// functionalities can not be easely created (for example due to thrid party code ownership).
        /// </summary>
        event DynamicPropertyChangedHandler DynamicPropertyChanged;
    }
}
