/*
 * Builds the poll and reply frames this transport sends, and splits incoming containers into
 * single messages. Each builder lays out header bytes holding flags and the local id. It then
 * stores a CRC over the preceding bytes in the last two positions, low byte first, and escapes the
 * result through BuildEscapedDatagram. DecodeFrames walks the two container formats recursively
 * and hands every leaf to MessageCodec.Deserialize.
 */
using System;
using System.Collections.Generic;

using Ace;






/// <summary>
/// Класс, применяемый при формировании и разборе транспортных кадров.
/// </summary>

internal static class FrameEncoder
{
	#region Построители кадров

	/// <summary>
	/// Метод, формирующий кадр с длинным заголовком и вложенными данными.
	/// </summary>
	/// <param name="localId">
	/// Идентификатор отправителя.
	/// </param>
	/// <param name="responseTime">
	/// Значение четвертого байта заголовка.
	/// </param>
	/// <param name="payload">
	/// Вложенные данные.
	/// </param>
	/// <returns>
	/// Экранированный кадр.
	/// </returns>

	internal static byte[] BuildFrameWithPayload
	(
		int localId,
		byte responseTime,
		byte[] payload
	)
	{
		// Four header bytes, the payload from offset 4, and two CRC bytes at the end.
		byte[] Result = new byte[payload.Length + 6];
		Buffer.BlockCopy(payload, 0, Result, 4, payload.Length);
		BuildLpuPositiveResponse(Result, localId, responseTime);
		return BuildEscapedDatagram(Result);
	}

	/// <summary>
	/// Метод, формирующий кадр с длинным заголовком.
	/// </summary>
	/// <param name="localId">
	/// Идентификатор отправителя.
	/// </param>
	/// <param name="responseTime">
	/// Значение четвертого байта заголовка.
	/// </param>
	/// <returns>
	/// Экранированный кадр.
	/// </returns>

	internal static byte[] BuildLongFrame
	(
		int localId,
		byte responseTime
	)
	{
		byte[] Result = new byte[6];
		// Flag bits 0x13 are set before the shared header fill adds its own bits.
		Result[0] |= 0x03;
		Result[0] |= 0x10;
		BuildLpuPositiveResponse(Result, localId, responseTime);
		return BuildEscapedDatagram(Result);
	}



	/// <summary>
	/// Метод, формирующий ответ на опрос.
	/// </summary>
	/// <param name="localId">
	/// Идентификатор отправителя.
	/// </param>
	/// <param name="emergencyState">
	/// Требование перевести в состояние Emergency или нет.
	/// </param>
	/// <param name="withAlarm">
	/// Ответ с тревогами.
	/// </param>
	/// <param name="withAccess">
	/// Ответ с доступом.
	/// </param>
	/// <returns>
	/// Экранированный кадр.
	/// </returns>

	internal static byte[] BuildMessage
	(
		int localId,
		bool emergencyState,
		bool withAlarm,
		bool withAccess
	)
	{
		byte[] Result = new byte[4];

		// The mode code goes in the low bits: 0x04 for neither, 0x01 for access only, 0x02 for
		// alarm only, 0x03 for both. The frame holds only the flag byte, the id byte and the CRC.
		if(!withAccess && !withAlarm) Result[0] = 0x04;
		else if(!withAlarm) Result[0] = 0x01;
		else if(!withAccess) Result[0] = 0x02;
		else Result[0] = 0x03;

		BuildLpuPositiveResponse(Result, localId, emergencyState);
		return BuildEscapedDatagram(Result);
	}



	/// <summary>
	/// Метод, формирующий кадр с вложенным сообщением.
	/// </summary>
	/// <param name="localId">
	/// Идентификатор отправителя.
	/// </param>
	/// <param name="emergencyState">
	/// Требование перевести в состояние Emergency или нет.
	/// </param>
	/// <param name="messageOrNull">
	/// Вложенное сообщение.
	/// </param>
	/// <returns>
	/// Экранированный кадр.
	/// </returns>

	internal static byte[] BuildFrame
	(
		int localId,
		bool emergencyState,
		byte[] messageOrNull
	)
	{
		// Two header bytes, then the message, then the two CRC bytes.
		byte[] Result = new byte[(messageOrNull == null ? 0 : messageOrNull.Length) + 4];
		if(messageOrNull != null) Buffer.BlockCopy(messageOrNull, 0, Result, 2, messageOrNull.Length);
		BuildLpuPositiveResponse(Result, localId, emergencyState);
		return BuildEscapedDatagram(Result);
	}



	/// <summary>
	/// Метод, формирующий короткий кадр с длинным заголовком.
	/// </summary>
	/// <param name="localId">
	/// Идентификатор отправителя.
	/// </param>
	/// <param name="rxchn">
	/// Значение четвертого байта заголовка.
	/// </param>
	/// <returns>
	/// Экранированный кадр.
	/// </returns>

	internal static byte[] BuildShortFrame
	(
		int localId,
		byte rxchn
	)
	{
		byte[] Result = new byte[6];
		Result[0] |= 0x04;
		BuildLpuPositiveResponse(Result, localId, rxchn);
		return BuildEscapedDatagram(Result);
	}




	private static void BuildLpuPositiveResponse
	(
		byte[] message,
		int localId,
		bool emergencyState
	)
	{
		if(emergencyState) {
			message[0] |= 0x10;
		}
		message[0] |= 0x20;
		// Only the low two bits of localId survive, in bits 6 and 7 of the first byte; bits 2 to 9
		// go to the second byte. Example: id 5 ORs 0x40 into byte 0 and puts 0x01 in byte 1.
		message[0] |= (byte) (localId << 6);
		message[1] = (byte) (localId >> 2);
		// The CRC covers every byte but the last two and is computed before escaping.
		int Crc = Crc32.ComputeCrcRange(0xA001, message, 0, message.Length - 2);
		message[message.Length - 2] = (byte) (Crc & 255);
		message[message.Length - 1] = (byte) ((Crc >> 8) & 255);
	}

	private static void BuildLpuPositiveResponse
	(
		byte[] message,
		int localId,
		byte responseTime
	)
	{
		message[0] |= 0x20;
		message[0] |= (byte) (localId << 6);
		// Byte 1 gets its top bit set, which overlays id bit 9. Byte 2 takes id bits 9 and up, and
		// byte 3 takes the caller's value. Example: id 5 gives byte 1 0x81 and byte 2 0.
		message[1] = (byte) ((localId >> 2) | 0x80);
		message[2] = (byte) (localId >> 9);
		message[3] = responseTime;
		int Crc = Crc32.ComputeCrcRange(0xA001, message, 0, message.Length - 2);
		message[message.Length - 2] = (byte) (Crc & 255);
		message[message.Length - 1] = (byte) ((Crc >> 8) & 255);
	}

	#endregion

	#region Обработчик входящих сообщений

	/// <summary>
	/// Разбор транспортного сообщения на отдельные сообщения.
	/// </summary>

	internal static void DecodeFrames
	(
		IMessageFactory factory,
		byte[] responses,
		ICollection<IMessage> output
	)
	{
		// Anything shorter than two bytes is parsed whole.
		if(responses.Length < 2) {
			output.Add(MessageCodec.Deserialize(factory, responses));
			return;
		}
		byte header = responses[0];
		byte tail = responses[1];

		switch(header) {
		case 0x7F:
			// Container 0x7F: byte 1 is the body length, and each item is a byte, its length byte,
			// then that many bytes. Example: 7F 06 10 02 aa bb 11 00 yields the items 10 02 aa bb
			// and 11 00. Bytes after the body are ignored, and an item that overruns it throws.
			int idx = 2;
			int count = idx + tail;
			if(count > responses.Length) {
				throw new ArgumentException(ErrorMessages.ResourceText06());
			}
			while(idx < count) {
				if(idx + 1 >= count) {
					throw new ArgumentException(ErrorMessages.ResourceText06());
				}
				byte len = responses[idx + 1];
				byte[] result = new byte[len + 2];
				if(idx + result.Length > count) {
					throw new ArgumentException(ErrorMessages.ResourceText06());
				}
				Buffer.BlockCopy(responses, idx, result, 0, result.Length);
				DecodeFrames(factory, result, output);
				idx += result.Length;
			}
			break;
		case 0x7D:
			if(responses.Length < 4) {
				throw new ArgumentException(ErrorMessages.ResourceText06());
			}
			// Block 0x7D: byte 2 is copied into each record and byte 3 is the record size; tail 2
			// with size 0 yields nothing. Example: tail 8 and size 3 give two records from offsets
			// 4 and 7, each rebuilt as source byte, 3, then three data bytes. A leftover shorter
			// than a record is ignored.
			byte srcLpu = responses[2];
			byte limit = responses[3];
			if((tail != 2) || (limit != 0)) {
				if(limit == 0) {
					throw new ArgumentException(ErrorMessages.ResourceText06());
				}
				int access = (tail - 2) / limit;
				for(int i = 0; i < access; i++) {
					int offset = 4 + (i * limit);
					if(offset + limit > responses.Length) {
						throw new ArgumentException(ErrorMessages.ResourceText06());
					}
					byte[] content = new byte[limit + 2];
					content[0] = srcLpu;
					content[1] = limit;
					Buffer.BlockCopy(responses, offset, content, 2, limit);
					// Each rebuilt record is decoded again, so it may itself be a container.
					DecodeFrames(factory, content, output);
				}
				break;
			}
			break;
		default:
			output.Add(MessageCodec.Deserialize(factory, responses));
			break;
		}
	}

	private static byte[] BuildEscapedDatagram
	(
		byte[] buffer
	)
	{
		// Counts the 0x5E bytes first so the output is sized exactly: a leading 0x5E, then every
		// 0x5E in the body followed by 0xFF. Example: 12 5E 34 becomes 5E 12 5E FF 34.
		int count = 0;
		foreach(byte ch in buffer) {
			if(ch == 0x5E) {
				count++;
			}
		}
		byte[] result = new byte[1 + count + buffer.Length];
		result[0] = 0x5E;
		int idx = 1;
		int i = 0;
		while(i < buffer.Length) {
			byte ch = buffer[i];
			result[idx] = ch;
			idx++;
			if(ch == 0x5E) {
				result[idx] = 0xFF;
				idx++;
			}
			i++;
		}
		return result;
	}

	#endregion

}
