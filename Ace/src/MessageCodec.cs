/*
 * Groups the codec helpers shared by the transport. They convert messages to and from raw frames
 * through their factory, wrap data in address headers, and choose and start the right request type
 * for a serialized request. Small helpers cover random bytes and atomic disposal. CreateSender
 * relies on Serialize, and both channel adapters call Encode before each request that expects a
 * reply.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

using Ace;






/// <summary>
/// Класс утилит транспортных каналов.
/// </summary>
internal static class MessageCodec
{

	/// <summary>
	/// Генератор случайных чисел транспортного уровня.
	/// </summary>

	private static readonly RandomNumberGenerator random
		= RandomNumberGenerator.Create();



	/// <summary>
	/// Генерация случайных байт.
	/// </summary>
	/// <param name="area">
	/// Непустой массив.
	/// </param>

	internal static void FillRandom
	(
		byte[] area
	)
	{
		// Fills the whole array from one cryptographic generator shared by all callers.
		random.GetBytes(area);
	}

	internal static void DisposeAndClear<T>
	(
		ref T area
	) where T: class, IDisposable
	{
		// Exchange clears the reference before disposing, so concurrent callers dispose the object
		// at most once and the field is null afterwards.
		T Disposable = Interlocked.Exchange(ref area, null);
		if(Disposable != null) Disposable.Dispose();
	}






	/// <summary>
	/// Метод кодирует сообщение в транспортный кадр.
	/// </summary>
	/// <param name="apdu">
	/// Сообщение.
	/// </param>
	/// <param name="checkProtocol">
	/// Метод, проверяющий идентификатор типа протокола.
	/// </param>
	/// <returns>
	/// Закодированное сообщение.
	/// </returns>

	internal static byte[] Serialize
	(
		IMessage apdu,
		Predicate<int> checkProtocol
	)
	{
		// Rejects a null message, and any message whose driver protocol type fails the caller's
		// check, before anything is written.
		if(apdu == null) throw new ArgumentNullException(StringTable.Get(-696837740), ErrorMessages.ResourceText08());
		IMessageFactory Factory = apdu.Factory;
		if(!checkProtocol(Factory.Driver.ProtocolType)) {
			throw new ArgumentOutOfRangeException(StringTable.Get(-696837729), apdu, ErrorMessages.ResourceText20());
		}
		using(MemoryStream Buffer = new MemoryStream()) {
			apdu.Factory.StoreMessage(Buffer, apdu);
			// The stream is rewound so the frame reader starts at the stored message.
			Buffer.Seek(0, SeekOrigin.Begin);
			return StreamFrameIO.ReadFrame(Buffer, apdu.Factory.Driver.ProtocolType);
		}
	}

	/// <summary>
	/// Разбор входящего транспортного сообщения.
	/// </summary>

	internal static IMessage Deserialize
	(
		IMessageFactory factory,
		byte[] messageOrNull
	)
	{
		MemoryStream Buffer = new MemoryStream();
		try {
			// Reverses Serialize: the raw frame is written under the factory's protocol type,
			// rewound, and parsed back into a message.
			StreamFrameIO.WriteFrame(Buffer, factory.Driver.ProtocolType, messageOrNull);
			Buffer.Seek(0, SeekOrigin.Begin);
			return factory.LoadMessage(Buffer);
		} finally {
			Buffer.Dispose();
		}
	}



	/// <summary>
	/// Создает и запускает запрос по шаблонному сообщению.
	/// </summary>
	/// <typeparam name="S">Тип транспорта.</typeparam>
	/// <param name="protocolType">Ожидаемый тип протокола сообщения.</param>
	/// <param name="transport">Транспорт, через который отсылается запрос.</param>
	/// <param name="templateMessage">Отсылаемое сообщение.</param>
	/// <param name="receiveOffset">Смещение буфера, куда складывается разбор
	/// входящих сообщений.</param>
	/// <param name="receiveLength">Выделенный размер буфера разбора входящих
	/// сообщений (или ноль).</param>
	/// <param name="receiveCallback">Подключаемый обработчик выдачи
	/// результата рабочей операции.</param>
	/// <param name="receiveState">Пользовательский объект, передаваемый
	/// `ReceiveCallback`.</param>
	/// <returns>
	/// Транспорт ожидания ответа на отосланный запрос.
	/// </returns>

	internal static AsyncRequest<S> CreateSender<S>
	(
		int protocolType,
		S transport,
		IMessage templateMessage,
		int receiveOffset,
		int receiveLength,
		AsyncCallback receiveCallback,
		object receiveState
	) where S: class, IChannel
	{
		byte[] RequestOrNull = MessageCodec.Serialize(templateMessage, delegate(int OutboundProtocol) {
			return OutboundProtocol == protocolType;
		});
		// Templates carrying one particular attribute value are refused before any request object
		// is built.
		if(StringTable.Get(-696837790).Equals(templateMessage.Info.Attributes[StringTable.Get(-696837770)])) {
			throw new ArgumentException(ErrorMessages.ResourceText12());
		}

		AsyncRequest<S> WaitCall;
		// The first matching header wins: a chunk request becomes a ChunkedMessageSender, and
		// anything else a plain request.
		if(ChunkedMessageSender<S>.IsValidHeader(RequestOrNull)) {
			WaitCall = new ChunkedMessageSender<S>(
				transport, RequestOrNull, receiveOffset, receiveLength,
				receiveCallback, receiveState);
		} else if(ChunkedMessageSender<S>.IsValidHeader(RequestOrNull)) {
			WaitCall = new ChunkedMessageSender<S>(
				transport, RequestOrNull, receiveOffset, receiveLength,
				receiveCallback, receiveState);
		} else {
			WaitCall = new AsyncRequest<S>(
				transport, RequestOrNull, receiveOffset, receiveLength,
				receiveCallback, receiveState);
		}
		// The factory is attached before Start because Start begins the exchange at once, and its
		// callbacks can run before this method returns.
		WaitCall.SetMessageFactory(templateMessage.Factory);
		WaitCall.Start();
		return WaitCall;
	}






	/// <summary>
	/// Условный вывод результата отладки.
	/// </summary>
	/// <param name="result">
	/// Данные отладки.
	/// </param>

	[Conditional("DEBUG")]
	internal static void TraceBuffer
	(
		byte[] result
	)
	{
	}






	/// <summary>
	/// Метод, добавляющий к данным адресный заголовок.
	/// </summary>

	internal static byte[] Encode
	(
		ChannelKind dstAddressType,
		int dstAddress,
		bool isBroadcast,
		byte[] dataOrNull
	)
	{
		byte AddressType;
		// The address byte is set as follows: RAS 1..16 become 16..31 (RAS 3 gives 18), and DGP
		// 1..15 become 33..47. Broadcast becomes 0 but is refused when isBroadcast is set, and any
		// other kind throws.
		switch(dstAddressType) {
		case ChannelKind.Broadcast:
			if(isBroadcast) {
				throw new ArgumentOutOfRangeException(StringTable.Get(-696837818), dstAddressType,
					ErrorMessages.ResourceText22());
			}
			AddressType = 0;
			break;
		case ChannelKind.RAS:
			if(dstAddress < 1 || dstAddress > 16) {
				throw new ArgumentOutOfRangeException(StringTable.Get(-696837815), dstAddress, ErrorMessages.ResourceText23());
			}
			AddressType = (byte) (dstAddress + 15);
			break;
		case ChannelKind.DGP:
			if(dstAddress < 1 || dstAddress > 15) {
				throw new ArgumentOutOfRangeException(StringTable.Get(-696837796), dstAddress, ErrorMessages.ResourceText23());
			}
			AddressType = (byte) (dstAddress + 32);
			break;
		default:
			throw new ArgumentOutOfRangeException(StringTable.Get(-696837849), dstAddressType,
				ErrorMessages.ResourceText22());
		}

		// With isBroadcast the data is wrapped twice: first with header 0x7C and address byte
		// 0x20, then with 0x7E and the computed address byte. Example: 4 data bytes become 7, then
		// 10.
		return Encode(isBroadcast? Encode(dataOrNull, 0x7C, 0x20): dataOrNull, 0x7E, AddressType);
	}

	private static byte[] Encode
	(
		byte[] data,
		byte header,
		byte address
	)
	{
		// The layout is header, data length plus one, address byte, then data. The 128-byte limit
		// allows at most 125 data bytes per wrap, or 122 when wrapped twice.
		if(data == null) data = new byte[0];
		if(data.Length + 3 > 128) throw new ArgumentOutOfRangeException(ErrorMessages.ResourceText16(), innerException: null);
		byte[] Result = new byte[data.Length + 3];
		Result[0] = header;
		Result[1] = (byte) (data.Length + 1);
		Result[2] = address;
		Buffer.BlockCopy(data, 0, Result, 3, data.Length);
		return Result;
	}
}
