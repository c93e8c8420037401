/*
 * Defines a closed set of five encoding kinds, one shared instance for each code from 0 to 4, and
 * each kind carries a label and its own digit conversions. Callers turn a stored integer code into
 * the matching instance with FromCode, then call ToDigit, FromDigit or GetLabel on it.
 */
using Ace;

internal abstract partial class EncodingKind
{
	private static readonly EncodingKind Zero = new ZeroType();
	private static readonly EncodingKind One = new OneByteType();
	private static readonly EncodingKind Two = new TwoByteType();
	private static readonly EncodingKind Three = new ThreeByteType();
	private static readonly EncodingKind Four = new FourByteType();

	private readonly int _code;
	private readonly string _label;

	/// <summary>
	/// Because the constructor is private, only types nested in this class can derive from it.
	/// </summary>
	private EncodingKind(int code, string label)
	{
		_code = code;
		_label = label;
	}

	internal abstract char ToDigit(int value);

	internal abstract int FromDigit(char digit);

	internal string GetLabel()
	{
		return _label;
	}

	internal static EncodingKind FromCode(int code)
	{
		// The code is compared against each instance in turn. Any code that matches none of them,
		// such as 5 or -1, throws InternalErrorException.
		if (code == Zero._code)
		{
			return Zero;
		}

		if (code == One._code)
		{
			return One;
		}

		if (code == Two._code)
		{
			return Two;
		}

		if (code == Three._code)
		{
			return Three;
		}

		if (code == Four._code)
		{
			return Four;
		}

		throw new InternalErrorException(9569807);
	}

	private sealed partial class FourByteType : EncodingKind
	{
		internal FourByteType()
			: base(4, StringTable.Get(868782554))
		{
		}
	}

	private sealed partial class TwoByteType : EncodingKind
	{
		internal TwoByteType()
			: base(2, StringTable.Get(868782539))
		{
		}
	}

	private sealed partial class ZeroType : EncodingKind
	{
		internal ZeroType()
			: base(0, StringTable.Get(868782554))
		{
		}
	}

	private sealed partial class ThreeByteType : EncodingKind
	{
		internal ThreeByteType()
			: base(3, StringTable.Get(868782563))
		{
		}
	}

	private sealed partial class OneByteType : EncodingKind
	{
		internal OneByteType()
			: base(1, StringTable.Get(868782582))
		{
		}
	}
}
