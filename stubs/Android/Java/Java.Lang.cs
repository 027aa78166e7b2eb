// Stand-in for java.lang of the Android host (Mono.Android's Java.Lang): the base object of every
// bound class and the few boxed values the Android head uses.
using System;
using Android.Runtime;

namespace Java.Lang
{
	/// <summary>
	/// Base of every Java-side object; here a plain .NET object with a fake handle.
	/// </summary>
	public class Object : IDisposable
	{
		static long lastHandle;

		public Object()
		{
			Handle = new IntPtr(global::System.Threading.Interlocked.Increment(ref lastHandle));
		}

		/// <summary>
		/// Wraps the given handle; a zero handle gets a fresh one, as if Java had made the object.
		/// </summary>
		public Object(IntPtr handle, JniHandleOwnership transfer) : this()
		{
			if (handle != IntPtr.Zero)
				Handle = handle;
		}

		/// <summary>
		/// Non-zero until the object is disposed.
		/// </summary>
		public IntPtr Handle { get; private set; }

		public Class Class => new Class(GetType());

		public void Dispose()
		{
			Dispose(true);
			Handle = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public sealed class Class : Object
	{
		public Class(Type type)
		{
			Type = type;
		}

		/// <summary>
		/// The .NET type this class object stands for.
		/// </summary>
		public Type Type { get; }
	}

	public interface ICharSequence
	{
		int Length();
	}

	public sealed class String : Object, ICharSequence
	{
		readonly string value;

		public String(string value)
		{
			this.value = value ?? "";
		}

		public int Length() => value.Length;

		public override string ToString() => value;
	}

	public abstract class Number : Object
	{
		public abstract int IntValue();
	}

	public sealed class Integer : Number
	{
		readonly int value;

		public Integer(int value)
		{
			this.value = value;
		}

		public override int IntValue() => value;

		public override string ToString() => value.ToString();
	}

	public sealed class Character : Object
	{
	}

	/// <summary>
	/// java.lang.System under the name the Android head imports statically.
	/// </summary>
	public static class System
	{
	}
}
