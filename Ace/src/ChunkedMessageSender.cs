/*
 * Reads a long reply in numbered chunks. The original request goes out first, then one chunk
 * request for each index from zero to five; each 45-byte chunk reply adds 42 data bytes to a
 * 255-byte buffer. When the last chunk arrives, or a reply is not a chunk, the result is reported
 * back over the channel and the request completes. Any failure is reported back with no message,
 * and the request then completes with the error.
 */
using System;




/// <summary>
/// Запрос, ответ на который вычитывается порциями по 42 байта.
/// </summary>
internal sealed class ChunkedMessageSender<T0>: AsyncRequest<T0> where T0: class, IChannel
{

	/// <summary>
	/// Запрос очередной порции (последний байт - номер порции).
	/// </summary>

	private readonly byte[] chunkRequest = new byte[] { 37, 2, 142, 0 };

	internal ChunkedMessageSender
	(
		T0 transport,
		byte[] requestData,
		int receiveOffset,
		int receiveLength,
		AsyncCallback receiveCallback,
		object receiveState
	)
	: base(transport, requestData, receiveOffset, receiveLength, receiveCallback, receiveState)
	{
		// Bytes 0 and 1 of the buffer are preset, and chunk data fills bytes 3 to 254.
		SetResponseData(new byte[255]);
		GetResponseData()[0] = 142;
		GetResponseData()[1] = 253;
	}

	/// <summary>
	/// Matches only an exact four-byte request equal to the initial chunk request, so CreateSender
	/// can pick this class for it.
	/// </summary>
	internal static bool IsValidHeader
	(
		byte[] requestData
	)
	{
		if(requestData.Length != 4) return false;
		return requestData[0] == 37 && requestData[1] == 2 && requestData[2] == 142 && requestData[3] == 0;
	}

	internal override void Start
	(
	)
	{
		try {
			channel.Terminate(request, new CompletionCallback(OnRequestSent));
		} catch(Exception error) {
			Complete(error);
		}
	}

	private static void IgnoreError
	(
		Exception error
	)
	{
	}

	private static bool IsChunkResponse
	(
		byte[] chunkRequestData,
		byte[] response
	)
	{
		// Accepts only a 45-byte reply (3 header bytes plus 42 data bytes) whose third byte echoes
		// the chunk index currently requested.
		if(response.Length != 45) return false;
		if(response[0] != 142 || response[1] != 43) return false;
		if(response[2] != chunkRequestData[3]) return false;
		return true;
	}

	private void OnRequestSent
	(
		Exception error
	)
	{
		if(error != null) {
			try {
				// The failure is reported over the channel with no message. Errors from that
				// report are swallowed, so the original error still reaches Complete.
				channel.Terminate(request, null, new CompletionCallback(IgnoreError));
			} catch(Exception) {
			}
			Complete(error);
			return;
		}
		try {
			channel.Terminate(chunkRequest, offset, count, new ResultCallback<byte[]>(OnChunkReceived));
		} catch(Exception sendError) {
			Complete(sendError);
		}
	}

	private void OnChunkReceived
	(
		byte[] response,
		Exception error
	)
	{
		if(error != null) {
			try {
				channel.Terminate(request, null, new CompletionCallback(IgnoreError));
			} catch(Exception) {
			}
			Complete(error);
			return;
		}
		// A reply that is not a chunk replaces the buffer and is reported back as the result.
		if(response == null || !IsChunkResponse(chunkRequest, response)) {
			SetResponseData(response);
			try {
				channel.Terminate(request, GetResponseData(), new CompletionCallback(OnResultSent));
			} catch(Exception sendError) {
				Complete(sendError);
			}
			return;
		}
		// Chunk n lands at 42*n+3. Chunk 0 fills bytes 3..44 and chunk 5 fills 213..254, the last
		// byte of the 255-byte buffer.
		Buffer.BlockCopy(response, 3, GetResponseData(), 42 * chunkRequest[3] + 3, 42);
		if(chunkRequest[3] == 5) {
			try {
				channel.Terminate(request, GetResponseData(), new CompletionCallback(OnResultSent));
			} catch(Exception sendError) {
				Complete(sendError);
			}
			return;
		}
		// The index byte is changed in place, so this instance's chunk request always carries the
		// next index. The array belongs to each instance.
		chunkRequest[3]++;
		try {
			channel.Terminate(chunkRequest, offset, count, new ResultCallback<byte[]>(OnChunkReceived));
		} catch(Exception sendError) {
			Complete(sendError);
		}
	}

	private void OnResultSent
	(
		Exception error
	)
	{
		if(error != null) {
			Complete(error);
			return;
		}
		// SetResult is reached only after the report back has succeeded.
		SetResult(GetResponseData());
	}
}
