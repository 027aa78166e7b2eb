/*
 * Maps any item to one and the same fixed Java string, so whatever uses it as a key function puts
 * every item under that single key.
 */
using Com.Telerik.Android.Common;
using System;
using Java.Lang;

namespace TorteZa.Droid.CustomRenderer
{
    public class CountryGroupDescriptor : Java.Lang.Object, IFunction
    {
        public Java.Lang.Object Apply(Java.Lang.Object item)
        {
            return new Java.Lang.String("Добавить сообщения из истории за последние 3 месяца");

        }
    }
}
