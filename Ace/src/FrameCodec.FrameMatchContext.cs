static partial class FrameCodec
{
    private sealed partial class FrameMatchContext
    {
        /// <summary>
        /// Accepts only a message whose driver protocol type is the expected code.
        /// </summary>
        internal bool Matches(int protocolType)
        {
            return protocolType == code;
        }
    }
}
