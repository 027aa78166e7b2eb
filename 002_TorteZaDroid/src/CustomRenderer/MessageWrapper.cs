/*
 * Holds one chat Message as a Java object so the Telerik adapter can store it. The renderer swaps
 * msg in place when that message changes.
 */
using System;
using TorteZa.Models.ElraTor;
using Java.Lang;

namespace TorteZa.Droid.CustomRenderer
{
    public class MessageWrapper : Java.Lang.Object
    {
        public Message msg;

        public MessageWrapper(Message msg)
        {
            this.msg = msg;
        }
    }
}
