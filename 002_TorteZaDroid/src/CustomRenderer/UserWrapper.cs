/*
 * Holds one UserV1 as a Java object so the Telerik list adapter can store it; IsNewItem starts as
 * true.
 */
using System;
using TorteZa.Models;

namespace TorteZa.Droid.CustomRenderer
{
    public class UserWrapper : Java.Lang.Object
    {
        public UserV1 user;
        public bool IsNewItem = true;

        public UserWrapper(UserV1 user)
        {
            this.user = user;
        }
    }
}
