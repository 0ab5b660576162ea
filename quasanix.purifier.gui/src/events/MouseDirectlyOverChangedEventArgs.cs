using System;
using System.Windows;

namespace quasanix.purifier.gui.Events
{
	/// <summary>
	/// Carries both sides of a Mouse.DirectlyOver change so handlers can react to the element left
	/// and the element entered; either side may be null when the pointer is over nothing.
	/// </summary>
	public class MouseDirectlyOverChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the old value of the Mouse.DirectlyOver property.
		/// </summary>
		public IInputElement Old { get; private set; }

		/// <summary>
		/// Gets the new value of the Mouse.DirectlyOver property.
		/// </summary>
		public IInputElement New { get; private set; }

		/// <summary>
		/// Constructs a new <see cref="MouseDirectlyOverChangedEventArgs"/>.
		/// </summary>
		/// <param name="oldElement">The old value of the Mouse.DirectlyOver property.</param>
		/// <param name="newElement">The new value of the Mouse.DirectlyOver property.</param>
		public MouseDirectlyOverChangedEventArgs(IInputElement oldElement, IInputElement newElement)
		{
			Old = oldElement;
			New = newElement;
		}
	}
}
