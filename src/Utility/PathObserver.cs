/*
 * Calls a handler whenever any property along a dotted path such as A.B.C changes on an
 * INotifyPropertyChanged object. Each observer watches one segment on its target. For longer paths
 * it owns a child observer on the current value of its first property. Any change on the target
 * rebuilds that child, so the chain follows replaced objects.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace ServeToMe.Utility
{
    public class PathObserver : IDisposable
    {
        public delegate void ObservedPathChangedHandler();
        PathObserver childObserver;

        INotifyPropertyChanged target;
        PropertyChangedEventHandler handler;

        public PathObserver(INotifyPropertyChanged aTarget, string keyPath, ObservedPathChangedHandler aHandler)
        {
            // A null target, such as a null object partway down the path, subscribes to nothing
            // and raises nothing.
            if (aTarget == null)
            {
                return;
            }

            string[] keys = keyPath.Split('.');
            if (keys.Length == 0)
                throw new ArgumentOutOfRangeException();

            handler = (o, args) =>
            {
                if (childObserver != null)
                {
                    childObserver.Dispose();
                    CreateChildObserver(aTarget, keys, aHandler);
                }

                if (args.PropertyName == keys[0])
                    aHandler();
            };

            target = aTarget;
            target.PropertyChanged += handler;
            if (keys.Length > 1)
                CreateChildObserver(aTarget, keys, aHandler);
        }

        void CreateChildObserver(INotifyPropertyChanged aTarget, string[] keys, ObservedPathChangedHandler aHandler)
        {
            // Reads the first property by reflection. Its value must be null or implement
            // INotifyPropertyChanged, or the cast throws.
            INotifyPropertyChanged newtarget = (INotifyPropertyChanged)aTarget.GetType().GetProperty(keys[0]).GetValue(aTarget, null);

            var newkeyPath = string.Join(".", keys, 1, keys.Length - 1);
            childObserver = new PathObserver(newtarget, newkeyPath, () => { aHandler(); });
        }

        /// <summary>
        /// Disposes the child too, so no segment of the path stays subscribed.
        /// </summary>
        public void Dispose()
        {
            if (target != null)
                target.PropertyChanged -= handler;
            if (childObserver != null)
                childObserver.Dispose();
            handler = null;
            target = null;
            childObserver = null;
        }
    }
}
