// Stand-in for the XLabs platform services and IoC (XLabs.Platform.Services.Media,
// XLabs.Platform.Services.Geolocation, XLabs.Platform.Device, XLabs.Ioc): contracts only; the
// device implementations live in the Android stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace XLabs.Platform.Services.Media
{
    public enum CameraDevice
    {
        Front
    }

    public class CameraMediaStorageOptions
    {
        public CameraDevice DefaultCamera { get; set; }

        /// <summary>
        /// The longest side of the picture in pixels; null keeps the original size.
        /// </summary>
        public int? MaxPixelDimension { get; set; }
    }

    /// <summary>
    /// Picks a photo from the gallery or takes one with the camera.
    /// </summary>
    public interface IMediaPicker
    {
        Task<MediaFile> SelectPhotoAsync(CameraMediaStorageOptions options);

        Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options);
    }

    /// <summary>
    /// A picked or taken photo.
    /// </summary>
    public class MediaFile
    {
        public MediaFile(Stream source)
        {
            Source = source;
        }

        /// <summary>
        /// The image data.
        /// </summary>
        public Stream Source { get; }
    }
}

namespace XLabs.Platform.Services.Geolocation
{
    public enum GeolocationError
    {
        PositionUnavailable
    }

    /// <summary>
    /// The fault of a failed GetPositionAsync.
    /// </summary>
    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error)
            : base(error.ToString())
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        event EventHandler<PositionErrorEventArgs> PositionError;

        event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>
        /// Gets the current position; timeout is in milliseconds.
        /// </summary>
        Task<Position> GetPositionAsync(int timeout, CancellationToken cancelToken, bool includeHeading);
    }

    public class Position
    {
        public DateTimeOffset Timestamp { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
    }

    public class PositionEventArgs : EventArgs
    {
    }
}

namespace XLabs.Platform.Device
{
    using XLabs.Platform.Services.Media;

    /// <summary>
    /// The device the app runs on.
    /// </summary>
    public interface IDevice
    {
        IMediaPicker MediaPicker { get; }

        IDisplay Display { get; }
    }

    /// <summary>
    /// The device's screen, in pixels.
    /// </summary>
    public interface IDisplay
    {
        int Width { get; }

        int Height { get; }
    }
}

namespace XLabs.Ioc
{
    /// <summary>
    /// Gives out registered services.
    /// </summary>
    public interface IResolver
    {
        T Resolve<T>() where T : class;
    }

    /// <summary>
    /// Takes service registrations; each Register returns the container so calls chain.
    /// </summary>
    public interface IDependencyContainer
    {
        IDependencyContainer Register<T>(Func<IResolver, T> func) where T : class;

        IDependencyContainer Register<T>(T instance) where T : class;
    }

    /// <summary>
    /// A container that is also its own resolver. A registered factory runs on every Resolve; an
    /// unregistered concrete class is created with its parameterless constructor, and an
    /// unregistered interface or abstract class resolves to null.
    /// </summary>
    public class SimpleContainer : IDependencyContainer, IResolver
    {
        readonly Dictionary<Type, Func<IResolver, object>> registrations = new Dictionary<Type, Func<IResolver, object>>();

        public IDependencyContainer Register<T>(Func<IResolver, T> func) where T : class
        {
            registrations[typeof(T)] = func;
            return this;
        }

        public IDependencyContainer Register<T>(T instance) where T : class
        {
            registrations[typeof(T)] = r => instance;
            return this;
        }

        public IResolver GetResolver() => this;

        public T Resolve<T>() where T : class
        {
            if (registrations.TryGetValue(typeof(T), out var func))
                return (T)func(this);
            return typeof(T).IsAbstract ? null : (T)Activator.CreateInstance(typeof(T));
        }
    }

    /// <summary>
    /// The app-wide resolver, set once by the platform start-up.
    /// </summary>
    public static class Resolver
    {
        static IResolver resolver;

        public static bool IsSet => resolver != null;

        public static void SetResolver(IResolver resolver) => Resolver.resolver = resolver;

        /// <summary>
        /// Null while no resolver is set.
        /// </summary>
        public static T Resolve<T>() where T : class => resolver?.Resolve<T>();
    }
}
