using System;
using TorteZa.Models;

namespace TorteZa.Droid.CustomRenderer
{
    public class UserWrapper : Java.Lang.Object
    {
        public UserV1 msg;
        public bool IsNewItem = true;

        public UserWrapper(UserV1 msg)
        {
            this.msg = msg;
        }
    }
}
