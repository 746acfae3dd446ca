/*
 * Base class for view models that raise PropertyChanged for a changed property and for every
 * property that declares a dependency on it. SetProperty stores a value only when it differs and
 * then calls OnPropertyChanged, which raises the change itself and then finds dependants by
 * reflection through DependsUponAttribute.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace IxriLia.App.Base
{
	public class BaseViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Overrides must call the base, or neither the property nor its dependants are announced.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {

            NotifyProperty(propertyName);
            NotifyDependentProperties(propertyName);
            
        }

        public void NotifyProperty(string propertyName)
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void NotifyDependentProperties(string propertyName)
        {
            if (PropertyChanged == null)
                return;

            // Dependants are raised directly rather than through OnPropertyChanged, so only one
            // level is followed. If FullName depends on FirstName and Label depends on FullName,
            // setting FirstName announces FirstName and FullName but not Label.
            foreach (var value in GetDependantProperties(propertyName))
                PropertyChanged(this, new PropertyChangedEventArgs(value));
        }

        private IEnumerable<string> GetDependantProperties(string inputName)
        {
            // The reflection scan runs on every notification and compares names exactly, so a
            // misspelled DependsUpon name never fires.
            var properties = from property in this.GetType().GetRuntimeProperties()
                             where property.GetCustomAttributes(typeof(DependsUponAttribute), true).Cast<DependsUponAttribute>().Any((attribute) => { return attribute.DependancyName == inputName; })
                             select property;

            return properties.Select(property => property.Name);


        }

        [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
        protected class DependsUponAttribute : Attribute
        {
            public DependsUponAttribute(string propertyName)
            {
                this.DependancyName = propertyName;
            }

            public string DependancyName
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// object.Equals treats two nulls as equal, so setting null over null returns false and
        /// raises nothing.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName]string propertyName = null)
        {
            if (object.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;

        }


	}
}
