using System;
using System.IO;
using System.Text;
using Ace;

/// <summary>
/// The message factory of the table driver. A message is a BitRecord over its raw bytes; a stored
/// message is one StreamFrameIO frame (AC E2 | ProtocolType | length | bytes), and a loaded one is
/// identified by the driver's decode tree. Factory-level properties live in the record of the
/// driver's entry with name 0. Its own exceptions carry the system's default texts, since the
/// resource behind ExceptionMessages is hidden.
/// </summary>
internal sealed class MessageFactory : IMessageFactory
{
    private readonly TableReader driver;
    private readonly BitRecord properties;
    private Encoding encoding = Encoding.UTF8;

    internal MessageFactory(TableReader driver)
    {
        this.driver = driver;
        int entry = driver.FindIndexByOffset(0);
        this.properties = entry != 0 ? new BitRecord(this, entry) : new BitRecord(this, 0, new byte[0]);
    }

    internal TableReader GetDriver()
    {
        return this.driver;
    }

    internal BitRecord GetPropertyBuffer()
    {
        return this.properties;
    }

    public Encoding Encoding
    {
        get
        {
            return this.encoding;
        }
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            this.encoding = value;
        }
    }

    public IMessageDriver Driver
    {
        get
        {
            return this.driver;
        }
    }

    public IMessage CreateMessage(string id)
    {
        if (id == null)
        {
            throw new ArgumentNullException(nameof(id));
        }
        int nameIndex = this.driver.FindStringIndex(id);
        int entry = nameIndex != 0 ? this.driver.FindIndexByOffset(nameIndex) : 0;
        if (entry == 0)
        {
            throw new ArgumentException(null, nameof(id));
        }
        return new MessageWrapper(this, new BitRecord(this, entry));
    }

    public IMessage LoadMessage(Stream inputStream)
    {
        if (inputStream == null)
        {
            throw new ArgumentNullException(nameof(inputStream));
        }
        byte[] data = StreamFrameIO.ReadFrame(inputStream, this.driver.ProtocolType);
        return new MessageWrapper(this, new BitRecord(this, ScanResult.FindValue(this.driver, data), data));
    }

    public void StoreMessage(Stream outputStream, IMessage message)
    {
        if (outputStream == null)
        {
            throw new ArgumentNullException(nameof(outputStream));
        }
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }
        MessageWrapper wrapper = message as MessageWrapper;
        if (wrapper == null)
        {
            throw new ArgumentException(null, nameof(message));
        }
        if (wrapper.Factory != this)
        {
            throw new ArgumentException(null, nameof(message));
        }
        byte[] data = wrapper.Serialize();
        if (data == null)
        {
            throw new ArgumentException(null, nameof(message));
        }
        StreamFrameIO.WriteFrame(outputStream, this.driver.ProtocolType, data);
    }

    public object GetProperty(string id, int index, object aux)
    {
        lock (this.properties)
        {
            return this.properties.GetValue(id, index, aux);
        }
    }

    public void SetProperty(string id, int index, object value)
    {
        lock (this.properties)
        {
            this.properties.SetValue(id, index, value);
        }
    }
}
