using System;

namespace P2NCommonLib.ClientServer
{
    /// <summary>
    /// What a P2BufferObject carries; the receiver dispatches on it.
    /// </summary>
    public enum CallBackType : uint
    {
        DefaultCallBack = 0,
        ExternalBookMark = 1
    }
}
