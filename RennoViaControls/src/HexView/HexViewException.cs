/*
 * Defines a small exception hierarchy for the hex view. HexViewException carries a fixed default
 * message or one the caller supplies, and its two subclasses each add their own default message,
 * so a handler can catch either the base type or one specific kind.
 */
using System;

namespace RennoVia.Controls.HexView
{
    public class HexViewException : Exception
    {
        public HexViewException()
            : base("Hex view error")
        {
        }

        public HexViewException(string m) : base(m)
        {
        }
    }

    public class BytesViewException : HexViewException
    {
        public BytesViewException()
            : base("Wrong BytesView format")
        {
        }

        public BytesViewException(string m) : base(m)
        {
        }
    }

    public class DrawHexViewException : HexViewException
    {
        public DrawHexViewException()
            : base("Draw hex view error")
        {
        }

        public DrawHexViewException(string m) : base(m)
        {
        }
    }
}
