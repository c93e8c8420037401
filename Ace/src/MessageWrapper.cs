/*
 * Presents a BitRecord as an IMessage for its factory, and every read or write of the record runs
 * under a lock on the record itself. Values the record returns that are themselves BitRecords are
 * wrapped again with the same factory, so nested messages report one factory. Failures in property
 * access are rethrown unchanged, after the property name, index, value and message id have been
 * added to the exception's Data.
 */
using Ace;

internal sealed class MessageWrapper : Ace.IMessage {
    private readonly MessageFactory factory;
    private readonly BitRecord record;

    internal MessageWrapper(MessageFactory factory, BitRecord record) {
        this.factory = factory;
        this.record = record;
    }

    public Ace.IMessageFactory Factory {
        get {
            return this.factory;
        }
    }

    public int Count {
        get {
            BitRecord syncRoot = this.record;
            // Locking on the record means all wrappers around the same BitRecord share one lock.
            global::System.Threading.Monitor.Enter(syncRoot);
            try {
                return this.record.GetRecordCount();
            }
            finally {
                global::System.Threading.Monitor.Exit(syncRoot);
            }
        }
        set {
            BitRecord syncRoot = this.record;
            global::System.Threading.Monitor.Enter(syncRoot);
            try {
                this.record.Resize(value);
            }
            finally {
                global::System.Threading.Monitor.Exit(syncRoot);
            }
        }
    }

    public Ace.IMessageInfo Info {
        get {
            return this.record.CreateMessageInfo();
        }
    }

    public bool Valid {
        get {
            BitRecord syncRoot = this.record;
            global::System.Threading.Monitor.Enter(syncRoot);
            try {
                return this.record.Validate();
            }
            finally {
                global::System.Threading.Monitor.Exit(syncRoot);
            }
        }
    }

    public object GetProperty(string name, int index, object defaultValue) {
        try {
            object result;
            BitRecord syncRoot = this.record;
            global::System.Threading.Monitor.Enter(syncRoot);
            try {
                result = this.record.GetValue(name, index, defaultValue);
                // A nested record is wrapped so callers never receive a raw BitRecord. The new
                // wrapper reuses this factory.
                BitRecord nested = result as BitRecord;
                if (nested != null) {
                    result = new MessageWrapper(this.factory, nested);
                }
                return result;
            }
            finally {
                global::System.Threading.Monitor.Exit(syncRoot);
            }
        }
        catch (global::System.Exception exception) {
            this.AddMessageId(exception);
            // The name and index keys are shared with SetProperty and GetPropertyStatus. Only the
            // third key differs between a default value and a value being set.
            exception.Data.Add(StringTable.Get(868782599), name);
            exception.Data.Add(StringTable.Get(868782637), index);
            exception.Data.Add(StringTable.Get(868782680), defaultValue);
            throw;
        }
    }

    public void SetProperty(string name, int index, object value) {
        try {
            BitRecord syncRoot = this.record;
            global::System.Threading.Monitor.Enter(syncRoot);
            try {
                this.record.SetValue(name, index, value);
            }
            finally {
                global::System.Threading.Monitor.Exit(syncRoot);
            }
        }
        catch (global::System.Exception exception) {
            this.AddMessageId(exception);
            exception.Data.Add(StringTable.Get(868782599), name);
            exception.Data.Add(StringTable.Get(868782637), index);
            exception.Data.Add(StringTable.Get(868782661), value);
            throw;
        }
    }

    public Ace.PropertyStatus GetPropertyStatus(string name, int index) {
        try {
            BitRecord syncRoot = this.record;
            global::System.Threading.Monitor.Enter(syncRoot);
            try {
                return this.record.GetStatus(name, index);
            }
            finally {
                global::System.Threading.Monitor.Exit(syncRoot);
            }
        }
        catch (global::System.Exception exception) {
            this.AddMessageId(exception);
            exception.Data.Add(StringTable.Get(868782599), name);
            exception.Data.Add(StringTable.Get(868782637), index);
            throw;
        }
    }

    /// <summary>
    /// Returns null instead of throwing when validation fails, so callers must check for it.
    /// Validation and data capture share one lock, so the record cannot change between them.
    /// </summary>
    internal byte[] Serialize() {
        BitRecord syncRoot = this.record;
        global::System.Threading.Monitor.Enter(syncRoot);
        try {
            if (!this.record.Validate()) {
                return null;
            }
            return this.record.CloneData();
        }
        finally {
            global::System.Threading.Monitor.Exit(syncRoot);
        }
    }

    /// <summary>
    /// Adds the message id only when the record yields info with a non-null Id; otherwise the
    /// exception carries only the property context.
    /// </summary>
    private void AddMessageId(global::System.Exception exception) {
        Ace.IMessageInfo info = this.record.CreateMessageInfo();
        string id = (info != null ? info.Id : null);
        if (id != null) {
            exception.Data.Add(StringTable.Get(868782704), id);
        }
    }
}
