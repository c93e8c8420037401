/*
 * Merges several positive replies from one factory into a single message. The constructor picks
 * the validator and leading prefix from the first bytes of a response pattern. Each Add serializes
 * the reply, validates it and passes it to the current step, a state machine that moves from
 * StartBuild to BuildFirst to Add2 while tallying a response count. Add returns false, leaving the
 * state as it was, when the count or merged length would exceed the driver's maximum. ToMessage
 * parses the bytes gathered so far.
 */
using System;

using Ace.Ats;
using Ace;






/// <summary>
/// Построитель пакета положительных ответов.
/// </summary>

internal sealed class MessageBuilder: IMessageBuilder
{
    #region Члены данных

    private readonly IMessageFactory factory;

	/// <summary>
	/// Upper bound for both the tallied count and the merged byte length, read from the driver's
	/// attributes.
	/// </summary>
	private readonly int maxLength;
	private readonly byte[] prefix;
	private readonly Predicate<byte[]> validator;
	/// <summary>
	/// Current step of the build; it is replaced as replies are accepted.
	/// </summary>
	private StepHandler step;

	// Пакет положительных ответов (по признаку responseCount > -1)
	private byte[] message;
	private int responseCount = -1;

	private delegate bool StepHandler
	(
		int forwardVerdict,
		byte[] message
	);

    #endregion

    #region Конструирование

    /// <summary>
    /// Конструирование.
    /// </summary>
    /// <param name="factory">
    /// Фабрика сообщений, в терминах которой вычисляется результат.
    /// </param>
    /// <param name="responsePattern">
    /// Образец, по началу которого выбирается формат результата.
    /// </param>

    internal MessageBuilder
    (
        IMessageFactory factory,
        byte[] responsePattern
    )
	{
		this.factory = factory;
		maxLength = Int32.Parse(this.factory.Driver.Attributes[StringTable.Get(-696837014)]);
		step = new StepHandler(StartBuild);

		// The request prefix is checked first and selects the fixed format; the other two prefixes
		// select the variable format.
		if(FrameCodec.StartsWith(responsePattern, FrameCodec.RequestPrefix, FrameCodec.RequestPrefix.Length)) {
			validator = BuildFixedResult_;
			prefix = FrameCodec.RequestPrefix;
		} else if(FrameCodec.StartsWith(responsePattern, FrameCodec.ResponsePrefix, FrameCodec.ResponsePrefix.Length)) {
			validator = BuildVariableResult_;
			prefix = FrameCodec.ResponsePrefix;
		} else if(FrameCodec.StartsWith(responsePattern, FrameCodec.ShortPrefix, FrameCodec.ShortPrefix.Length)) {
			validator = BuildVariableResult_;
			prefix = FrameCodec.ShortPrefix;
		} else {
			throw new ArgumentException(ErrorMessages.ResourceText22(), StringTable.Get(-696836995));
		}
	}

	#endregion

    #region IMessageBuilder Members

    bool IMessageBuilder.Add
    (
        IMessage forwardResultOrNull,
        int possibleResponsesMask
    )
	{
		if(forwardResultOrNull == null) {
			throw new ArgumentNullException(StringTable.Get(-696837056));
		}
		if(factory != forwardResultOrNull.Factory) {
			throw new ArgumentException(ErrorMessages.ResourceText06(), StringTable.Get(-696837045));
		}
		byte[] MessageResult = MessageCodec.Serialize(forwardResultOrNull, FrameCodec.IsSpecialCode);
		// A reply that fails the validator is refused before the step sees it, so the state is
		// untouched.
		if(!validator(MessageResult)) {
			throw new ArgumentException(ErrorMessages.ResourceText06(), StringTable.Get(-696837026));
		}
		return step(possibleResponsesMask, MessageResult);
	}

	IMessage IMessageBuilder.ToMessage
	(
    )
	{
		// Null until a reply is accepted. After exactly one reply, the message is that reply
		// unmerged.
		return message == null ? null: MessageCodec.Deserialize(factory, message);
	}

    #endregion

    #region Реализация

    private static bool BuildVariableResult_
	(
		byte[] singleMessage
	)
	{
		// Accepts a reply that starts with 0xA0 but not with the short prefix, or a five-byte
		// reply that starts with 0xF0.
		return
			((singleMessage[0] == 0xA0) && !FrameCodec.StartsWith(singleMessage, FrameCodec.ShortPrefix, FrameCodec.ShortPrefix.Length)) ||
			((singleMessage[0] == 0xF0) && (singleMessage.Length == 5))
		;
	}

	private static bool BuildFixedResult_
	(
		byte[] singleMessage
	)
	{
		// Accepts only a reply that starts with 0xC0 but not with the request prefix.
		return
			((singleMessage[0] == 0xC0) && !FrameCodec.StartsWith(singleMessage, FrameCodec.RequestPrefix, FrameCodec.RequestPrefix.Length))
		;
	}

	private static byte[] BuildVariableResult_
	(
		byte[] pattern,
		byte[] addend
	)
	{
		byte[] Message;
		int Src;
		int Length = addend.Length - 1;
		// The addend's first byte is dropped and the rest is appended after a length run: one 255
		// for each full 255, then the remainder. A 0xF0 addend records a count of zero, but its
		// bytes are still appended. Example: a 3-byte pattern and a 5-byte addend starting 0xA0
		// give 8 bytes: pattern, 4, then addend bytes 1..4. A 300-byte addend writes 255, then 44.
		int Cnt = (addend[0] == 0xF0)? 0: Length;
		int Packages = 1 + (Cnt / 255);

		Src = pattern.Length;
		Message = new byte[Src + Packages + Length];

		Buffer.BlockCopy(pattern, 0, Message, 0, Src);		// Сохранение выявленной части сообщения
		for(; Cnt >= 255; Cnt -= 255) {
			Message[Src++] = 255;
		}
		Message[Src++] = (byte) Cnt;							// А это доп. часть
		Buffer.BlockCopy(addend, 1, Message, Src, Length);	// А это, собственно, положительные ответы
		return Message;
	}

	private int BuildVariablePart_
	(
		int possibleResponsesMask
	)
	{
		// On the first reply the count must be 0 or at least 3. After a zero count only zero may
		// follow; otherwise each further count must be at least 3 and is added. Example: 5 first,
		// then a second 3 that BuildFirst raises to 7, gives 12.
		int Forward = responseCount;
		if(Forward == -1) {
			if((possibleResponsesMask != 0) && possibleResponsesMask < 3) {
				throw new ArgumentException(ErrorMessages.ResourceText23(), StringTable.Get(-696837087));
			}
			return possibleResponsesMask;

		} else if(Forward == 0) {
			if(possibleResponsesMask != 0) {
				throw new ArgumentException(ErrorMessages.ResourceText23(), StringTable.Get(-696837068));
			}
			return 0;
		}
		if(possibleResponsesMask < 3) {
			throw new ArgumentException(ErrorMessages.ResourceText23(), StringTable.Get(-696837057));
		}
		return responseCount + possibleResponsesMask;
	}

	// responseCount == -1
	private bool StartBuild
	(
		int possibleResponsesMask,
		byte[] responseMessageOrNull
	)
	{
		possibleResponsesMask = BuildVariablePart_(possibleResponsesMask);
		// Over the limit returns false without changing state.
		if(possibleResponsesMask > maxLength) return false;

		responseCount = possibleResponsesMask;
		message = responseMessageOrNull;
		step = new StepHandler(BuildFirst);
		return true;
	}

	// responseCount >= 0
	private bool BuildFirst
	(
		int possibleResponsesMask,
		byte[] responseMessageOrNull
	)
	{
		// The second reply adds 4 to a non-zero count before the usual tally.
		possibleResponsesMask = BuildVariablePart_((possibleResponsesMask != 0)
			? (possibleResponsesMask + 4): possibleResponsesMask);
		if(possibleResponsesMask > maxLength) return false;

		// Rebuilds the stored first reply behind the prefix, then appends the second. The result
		// is prefix, run, first reply without its first byte, run, second reply without its first
		// byte.
		byte[] Message = BuildVariableResult_(BuildVariableResult_(prefix, message), responseMessageOrNull);
		if(Message.Length > maxLength) return false;

		responseCount = possibleResponsesMask;
		step = new StepHandler(Add2);
		message = Message;
		return true;
	}

	// responseCount += possibleResponsesMask; message += responseMessageOrNull
	private bool Add2
	(
		int possibleResponsesMask,
		byte[] responseMessageOrNull
	)
	{
		possibleResponsesMask = BuildVariablePart_(possibleResponsesMask);
		if(possibleResponsesMask > maxLength) return false;
		// Later replies are appended to the merged bytes the same way.
		byte[] Message = BuildVariableResult_(message, responseMessageOrNull);
		if(Message.Length > maxLength) return false;

		responseCount = possibleResponsesMask;
		message = Message;
		return true;
	}

	#endregion
}
