/*
 * Starts reading as soon as it is constructed and keeps one read outstanding, reusing the same
 * buffer. Each completion hands the bytes to DataReceived and then issues the next read, while
 * writes go straight to the stream.
 */
using System;
using System.IO;

internal sealed class ChannelReader : Ace.Communication.AbstractCommunicationChannel
{
    private readonly Stream m_stream;
    private readonly bool m_ownsStream;
    private bool m_closing;

    internal ChannelReader(Stream stream, bool ownsStream, int bufferSize)
    {
        m_stream = stream;
        m_ownsStream = ownsStream;
        byte[] buffer = new byte[bufferSize];
        // The buffer travels as the async state so each completion can reuse it for the next read.
        m_stream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(OnReadCompleted), buffer);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        m_stream.Write(buffer, offset, count);
    }

    protected override void Dispose(bool explicitDispose)
    {
        try
        {
            // Set before the stream is closed, so read failures caused by the close are ignored
            // rather than forwarded.
            m_closing = true;
            if (explicitDispose && m_ownsStream)
                m_stream.Dispose();
        }
        finally
        {
            base.Dispose(explicitDispose);
        }
    }

    private void OnReadCompleted(IAsyncResult result)
    {
        byte[] buffer = (byte[])result.AsyncState;
        try
        {
            // A zero-byte EndRead, as at end of stream, is still passed on, and another read is
            // started after it.
            DataReceived(buffer, 0, m_stream.EndRead(result));
        }
        catch (Exception ex)
        {
            if (m_closing)
                return;
            ForwardException(ex);
        }
        try
        {
            m_stream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(OnReadCompleted), buffer);
        }
        catch (Exception ex)
        {
            if (m_closing)
                return;
            ForwardException(ex);
        }
    }
}
