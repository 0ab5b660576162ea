/*
 * Watches one property of a WPF DependencyObject by binding it one way into its own Value
 * dependency property, and raises ValueChanged whenever that binding changes Value. The source is
 * held only through a WeakReference, which the PropertySource getter reads. Separately, every
 * IDynamicFields member is forwarded to a store obtained from DynamicFieldsImp.GetDynamicFields(),
 * and the store's DynamicPropertyChanged events are re-raised with the notifier as sender. Dispose
 * removes the binding, clears the forwarded fields and unsubscribes from the store; after that the
 * IDynamicFields members can no longer be used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace quasanix.purifier.gui.Lib
{
    using agp = quasanix.purifier_api.Utils;

    /// <summary>
    /// Sealed, so the Dispose(bool) pattern can stay private with no subclass cleanup to chain.
    /// </summary>
    public sealed class PropertyChangeNotifier : DependencyObject, IDisposable, agp.IDynamicFields
    {
        /// <summary>
        /// Weak, so that PropertySource can return null once the source has been collected.
        /// </summary>
        private WeakReference _propertySource;
        /// <summary>
        /// The store that every IDynamicFields call is delegated to; it is set in the constructor
        /// and set to null by Dispose.
        /// </summary>
        private agp.IDynamicFields _fields;
        private bool disposedValue;

        public PropertyChangeNotifier(DependencyObject propertySource, string path) :
            this(propertySource, new PropertyPath(path))
        {
        }

        public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property) :
            this(propertySource, new PropertyPath(property))
        {
        }

        /// <summary>
        /// Both other constructors lead here; a null argument throws before any binding or
        /// subscription is made.
        /// </summary>
        public PropertyChangeNotifier(DependencyObject propertySource, PropertyPath property)
        {
            if (propertySource == null)
            {
                throw new ArgumentNullException("propertySource");
            }
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            _propertySource = new WeakReference(propertySource);
            var binding = new Binding();
            binding.Path = property;
            binding.Mode = BindingMode.OneWay;
            binding.Source = propertySource;
            // Once the binding is set, WPF writes the source's value into Value. ValueChanged
            // handlers can only be added after the constructor returns, so they do not see this
            // first value.
            BindingOperations.SetBinding(this, ValueProperty, binding);
            _fields = quasanix.purifier.gui.Lib.DynamicFieldsImp.GetDynamicFields();
            _fields.DynamicPropertyChanged += _fields_DynamicPropertyChanged;
        }

        public DependencyObject PropertySource
        {
            get
            {
                try
                {
                    // Any exception while reading the weak reference is swallowed and reported as
                    // null, the same result as a collected source.
                    return _propertySource.IsAlive ? _propertySource.Target as DependencyObject : null;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Runs for each change of Value, whether it comes from the binding or from the Value
        /// setter; WPF does not call it when the new value equals the old one.
        /// </summary>
        private static void onPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyChangeNotifier control = (PropertyChangeNotifier)d;
            if (control.ValueChanged != null)
            {
                control.ValueChanged(control, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The default is null, so a source property that is null from the start raises no change.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(PropertyChangeNotifier),
                new FrameworkPropertyMetadata((object)null,
                    new PropertyChangedCallback(onPropertyChanged)));

        [Description("Returns/sets the value of the property")]
        [Category("Behavior")]
        [Bindable(true)]
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event EventHandler ValueChanged;

        public event agp.DynamicPropertyChangedHandler DynamicPropertyChanged;

        #region IDynamicFields Members

        public void ClearDynamicFields()
        {
            _fields.ClearDynamicFields();
        }

        public void SetDynamicFieldValue<T>(string name, T value)
        {
            _fields.SetDynamicFieldValue<T>(name, value);
        }

        public bool? DeleteDynamicField(string name)
        {
            return _fields.DeleteDynamicField(name);
        }

        public bool GetDynamicFieldValue<T>(string name, ref T result)
        {
            return _fields.GetDynamicFieldValue<T>(name, ref result);
        }

        public T GetDynamicFieldValue<T>(string name)
        {
            return _fields.GetDynamicFieldValue<T>(name);
        }

        public bool IsDynamicFieldPresent(string name)
        {
            return _fields.IsDynamicFieldPresent(name);
        }

        public bool GetDynamicFieldType(string name, out Type type)
        {
            return _fields.GetDynamicFieldType(name, out type);
        }

        public IEnumerable<string> GetDynamicFieldNames()
        {
            return _fields.GetDynamicFieldNames();
        }

        /// <summary>
        /// Re-raises store events with this notifier, not the store, as sender.
        /// </summary>
        private void _fields_DynamicPropertyChanged(object sender, string property)
        {
            if (DynamicPropertyChanged != null)
            {
                DynamicPropertyChanged(this, property);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// disposedValue makes later calls do nothing. Only the disposing path touches the binding
        /// and the store; the finalizer path just drops the references.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    BindingOperations.ClearBinding(this, ValueProperty);
                    // Runs before _fields is set to null, because it goes through _fields.
                    ClearDynamicFields();
                    _fields.DynamicPropertyChanged -= _fields_DynamicPropertyChanged;
                }

                DynamicPropertyChanged = null;
                // After this, any IDynamicFields member throws NullReferenceException. The handler
                // subscribed on the store is removed above when disposing.
                _fields = null;
            }
            this.disposedValue = true;
        }

        ~PropertyChangeNotifier()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
