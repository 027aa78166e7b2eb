/*
 * Class-only attribute, not inherited by subclasses, holding a Type fixed at construction.
 */
using System;

namespace TorteZa
{
	[AttributeUsage (AttributeTargets.Class, Inherited = false)]
	public class ViewTypeAttribute : Attribute
	{
		public ViewTypeAttribute (Type viewType)
		{
			ViewType = viewType;
		}

		/// <summary>
		/// Private setter: only the constructor assigns it.
		/// </summary>
		public Type ViewType { get; private set; }
	}
}
