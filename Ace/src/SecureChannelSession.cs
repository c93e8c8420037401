using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Ace;


internal sealed class ChannelConnection : ICommunicationChannelListener
{
    private readonly static List<WeakReference> _channelObserverReferences = new List<WeakReference>(16);
    private readonly ICommunicationChannel _communicationChannel;
    private readonly Dictionary<int, WeakReference> _sessionReferences = new Dictionary<int, WeakReference>(16);
    private readonly AtomicSlot<Timer> _pingTimerReference = new AtomicSlot<Timer>();
    private readonly FrameAssembler _packetParser = new FrameAssembler(2);
    private readonly AtomicSlot<IDisposable> _disposableResourcesReference = new AtomicSlot<IDisposable>();
    private readonly AtomicSlot<PingingChannel2> _pingingSessionReference = new AtomicSlot<PingingChannel2>();
    private readonly SerialDispatcher _closeHandlers = new SerialDispatcher();
    private readonly AtomicInt _lastActivityTime = new AtomicInt();


    private ChannelConnection(ICommunicationChannel communicationChannel)
    {
        _communicationChannel = communicationChannel;
        communicationChannel.AddListener(this);
    }


    void ICommunicationChannelListener.OnData(object sender, CommunicationChannelDataReceivedEventArgs e)
    {
        byte[] buffer = e.Buffer;
        int offset = e.Offset;
        int bytes = e.Count;

        // read incoming bytes and pass them to packet parser object

        for (int index = offset; index < offset + bytes; ++index)
        {
            _packetParser.PushByte(buffer[index]);

            if (!_packetParser.HasCompleteFrame())
                continue;

            // remember the time of the last received packet

            _lastActivityTime.Set(Environment.TickCount);

            // pass complete packet to the handlers

            byte[] completePacket = _packetParser.TakeFrame();

            _packetParser.Reset();

            OnPacketReceived(completePacket);
        }
    }

    void ICommunicationChannelListener.OnError(object sender, System.UnhandledExceptionEventArgs e)
    {
        foreach (WeakReference sessionReference in CopySessionReferences())
        {
            PingingChannel2 session = sessionReference.Target as PingingChannel2;

            if (session != null)
                session.GetErrorHandler().NotifyError((Exception)e.ExceptionObject);
        }
    }


    internal static ChannelConnection GetOrCreate(ICommunicationChannel communicationChannel, PingingChannel2 owner)
    {
        // create a new communication channel observer if the required one wasn't found

        ChannelConnection channelObserver;
        int emptySlot;

        lock (_channelObserverReferences)
        {
            emptySlot = 0;

            WeakReference weakReferenceToEmptySlot = null;

            foreach (WeakReference reference in _channelObserverReferences)
            {
                object objectInReference = reference.Target;

                if (objectInReference != null)
                {
                    channelObserver = (ChannelConnection)objectInReference;

                    if (channelObserver._communicationChannel != communicationChannel)
                        continue;

                    channelObserver.SubscribeInternal(owner);

                    return channelObserver;
                }

                // GC has collected the observer, remember an empty reference slot
                if (weakReferenceToEmptySlot == null)
                {
                    weakReferenceToEmptySlot = reference;
                    ++emptySlot;
                }
            }

            channelObserver = new ChannelConnection(communicationChannel);

            channelObserver.SubscribeInternal(owner);

            if (weakReferenceToEmptySlot == null)
                _channelObserverReferences.Add(new WeakReference(channelObserver));
            else
                weakReferenceToEmptySlot.Target = channelObserver;

            if (emptySlot > _channelObserverReferences.Capacity / 2)
                _channelObserverReferences.RemoveAll(r => r.Target == null); // clean the list of uneeded references
        }

        return channelObserver;
    }

    internal void AddCloseHandler(Action<IDisposable> handler)
    {
        _closeHandlers.Enqueue(handler);
    }

    internal IDisposable TakeCloseHandler()
    {
        return _closeHandlers.TryAcquire();
    }

    internal void WriteFrame(byte[] buffer, int offset, int count)
    {
        int timeFromLastPacketReceived = Environment.TickCount - _lastActivityTime.Get();

        if (timeFromLastPacketReceived >= 0 && timeFromLastPacketReceived < 50)
            Thread.Sleep(50 - timeFromLastPacketReceived);

        _communicationChannel.Write(buffer, offset, count);

        // reset time of the last packet sending

        _lastActivityTime.Set(Environment.TickCount);
    }

    internal void FlushPending()
    {
        IDisposable disposableResource = TakeCloseHandler();

        if (disposableResource != null)
        {
            IDisposable object2lock = disposableResource;

            Monitor.Enter(object2lock);

            try
            {
                DrainPending(disposableResource);
            }
            finally
            {
                Monitor.Exit(object2lock);
            }
        }
    }

    internal void DrainPending(IDisposable disposableResource)
    {
        while (!TryToDisposeDisposableResource(disposableResource))
        {
        }
    }

    internal int GetShortestDelay()
    {
        int minimalTimeToPingInMilliseconds = -1;

        foreach (WeakReference weakReference in CopySessionReferences())
        {
            object objectInReference = weakReference.Target;

            if (objectInReference != null)
            {
                int timeToPing = ((PingingChannel2)objectInReference).GetRemainingPingTime();

                if (timeToPing != -1)
                    minimalTimeToPingInMilliseconds = minimalTimeToPingInMilliseconds == -1 ? timeToPing : Math.Min(timeToPing, minimalTimeToPingInMilliseconds);
            }
        }

        return minimalTimeToPingInMilliseconds;
    }

    internal void RemoveSession(PingingChannel2 session)
    {
        bool isEmpty;

        lock (_sessionReferences)
        {
            _sessionReferences.Remove(session.GetSessionId());

            isEmpty = _sessionReferences.Count == 0;
        }

        if (isEmpty)
        {
            // critical double check to make sure nothing has been changed after releasing the lock

            lock (_channelObserverReferences)
                lock (_sessionReferences)
                {
                    if (_sessionReferences.Count == 0)
                    {
                        _channelObserverReferences.RemoveAll(IsMyOwnWeakRef);

                        _communicationChannel.RemoveListener(this);
                    }
                }
        }
    }

    // /!\ Must be static /!\
    private static void TimerRestartCallback(object weakRefTimer)
    {
        ChannelConnection channelConnection = (ChannelConnection)((WeakReference)weakRefTimer).Target;

        if (channelConnection != null)
            channelConnection.HandlePingTimer();
    }

    private void HandlePingTimer()
    {
        _pingTimerReference.Set(null);

        IDisposable disposableResource = _disposableResourcesReference.Get();

        if (disposableResource != null)
        {
            bool pingFinished = false;

            lock (disposableResource)
                pingFinished = HandlePingTimeout();

            if (pingFinished)
            {
                disposableResource.Dispose();

                _pingTimerReference.CompareAndSet(null, new Timer(TimerRestartCallback, new WeakReference(this), 0, -1));
            }
        }
        else
        {
            disposableResource = TakeCloseHandler();

            if (disposableResource != null)
            {
                lock (disposableResource)
                    DrainPending(disposableResource);
            }
        }
    }

    private bool HandlePingTimeout()
    {
        PingingChannel2 pingingSession = _pingingSessionReference.Exchange(null);

        int sessionId = pingingSession.GetSessionId();

        if (FindSession(sessionId) == pingingSession)
            pingingSession.GetErrorHandler().NotifyConnectionState(false);

        int timeToPing = SendNextPing();

        if (timeToPing == -1)
        {
            _disposableResourcesReference.Exchange(null);

            return true;
        }

        _pingTimerReference.CompareAndSet(null, new Timer(TimerRestartCallback, new WeakReference(this), timeToPing, -1));

        return false;
    }

    private void ReleaseIfIdle()
    {
        if (SendNextPing() == -1)
            _disposableResourcesReference.Exchange(null).Dispose();
    }

    private bool TryToDisposeDisposableResource(IDisposable disposableResource)
    {
        int minimalTimeToPingInMilliseconds = GetShortestDelay();

        if (minimalTimeToPingInMilliseconds == -1)
        {
            disposableResource.Dispose();

            return true;
        }

        if (minimalTimeToPingInMilliseconds > 0)
        {
            _pingTimerReference.CompareAndSet(null, new Timer(TimerRestartCallback, new WeakReference(this), minimalTimeToPingInMilliseconds, -1));

            disposableResource.Dispose();

            return true;
        }

        // some session has to be pinged immediately

        try
        {
            _disposableResourcesReference.CompareAndSet(null, disposableResource);

            minimalTimeToPingInMilliseconds = SendNextPing();

            if (minimalTimeToPingInMilliseconds != -1)
            {
                _pingTimerReference.CompareAndSet(null, new Timer(TimerRestartCallback, new WeakReference(this), minimalTimeToPingInMilliseconds, -1));

                return true;
            }

            _disposableResourcesReference.Set(null);

            disposableResource = null;

            return false;
        }
        finally
        {
            if (_disposableResourcesReference.Get() != disposableResource)
                disposableResource.Dispose();
        }
    }

    private int SendNextPing()
    {
        foreach (WeakReference weakReference in CopySessionReferences())
        {
            object objectInReference = weakReference.Target;

            if (objectInReference != null)
            {
                PingingChannel2 session = (PingingChannel2)objectInReference;

                int pingTimeout = session.SendPing();

                if (pingTimeout != -1)
                {
                    _pingingSessionReference.CompareAndSet(null, session);

                    return pingTimeout;
                }
            }
        }

        return -1;
    }

    private void OnPacketReceived(byte[] packet)
    {
        if (packet.Length < 4)
            return; // too small, leave it

        if ((packet[0] & 0x20) != 0)
            return;

        // check CRC16

        int crc16 = Crc32.ComputeCrcRange(0xA001, packet, 0, packet.Length - 2);

        int packetCrc16 = packet[packet.Length - 1] * 256 + packet[packet.Length - 2];

        if (crc16 != packetCrc16)
            return; // CRC16 doesn't match, leave it

        int packetId = (packet[0] >> 6) + (packet[1] << 2);

        byte[] fromLine;

        if ((packet[0] & 0x0F) != 0)
        {
            fromLine = new byte[1];
            fromLine[0] = (byte)(packet[0] & 0x0F);
        }
        else
        {
            fromLine = new byte[packet.Length - 4];
            Buffer.BlockCopy(packet, 2, fromLine, 0, fromLine.Length);
        }

        // pass the packet to the session it belongs to

        PingingChannel2 session = FindSession(packetId);

        if (session != null)
        {
            if (!_pingingSessionReference.CompareAndSet(session, null))
            {
                // the packet is not the answer for a ping
                session.DispatchData(fromLine);

                return;
            }

            // the packet is the answer for the ping
            Timer pingTimer = _pingTimerReference.Exchange(null);

            if (pingTimer != null)
                pingTimer.Dispose();

            ReleaseIfIdle();

            if (ChannelHandlerBase.IsControlFrame(fromLine) && session.TryHandleMessage(fromLine))
                session.ResetPing();
        }
    }

    private List<WeakReference> CopySessionReferences()
    {
        lock (_sessionReferences)
            return new List<WeakReference>(_sessionReferences.Values);
    }

    private PingingChannel2 FindSession(int sessionId)
    {
        WeakReference weakReference;

        lock (_sessionReferences)
        {
            if (!_sessionReferences.TryGetValue(sessionId, out weakReference))
                return null;
        }

        return (PingingChannel2)weakReference.Target;
    }

    private void SubscribeInternal(PingingChannel2 session)
    {
        lock (_sessionReferences)
        {
            WeakReference weakReference;

            if (!_sessionReferences.TryGetValue(session.GetSessionId(), out weakReference))
            {
                _sessionReferences.Add(session.GetSessionId(), new WeakReference(session));

                return;
            }

            if (weakReference.Target == null)
            {
                weakReference.Target = session;

                return;
            }

            throw new ArgumentException(ErrorMessages.ResourceText03(), StringTable.GetString(-696836425));
        }
    }

    private bool IsMyOwnWeakRef(WeakReference weakReference)
    {
        return weakReference.Target == this;
    }
}


internal static class CipherHelper
{
    internal static ICipher2 CreateCipher(byte[] secretKey)
    {
        switch (secretKey.Length)
        {
            case 16:
            case 24:
            case 32:

                return new AesEcbBlockCipher(secretKey);

            default:

                throw new ArgumentException();
        }
    }

    internal static byte[] Encrypt(ICipher2 cipher, byte[] nonce, byte[] data)
    {
        if (cipher == null || nonce == null)
            return data;

        byte[] initializationVector = new byte[8];

        MessageCodec.FillRandom(initializationVector);

        byte[] encryptionResultBuffer = new byte[data.Length + 8];

        Buffer.BlockCopy(initializationVector, 0, encryptionResultBuffer, 0, 8);

        CreateTransform(cipher, nonce, initializationVector).Encrypt(data.Length, data, 0, encryptionResultBuffer, 8);

        return encryptionResultBuffer;
    }

    internal static byte[] Decrypt(ICipher2 cipher, byte[] nonce, byte[] data)
    {
        if (cipher == null || nonce == null)
            return data;

        if (data.Length <= 8)
            return null;

        byte[] decryptionResult = new byte[data.Length - 8];

        CreateTransform(cipher, nonce, data).Decrypt(decryptionResult.Length, data, 8, decryptionResult, 0);

        return decryptionResult;
    }

    private static ICipher CreateTransform(ICipher2 cipher, byte[] nonce, byte[] initializationVector)
    {
        byte[] vector = new byte[8 + nonce.Length];

        Buffer.BlockCopy(initializationVector, 0, vector, 0, Math.Min(8, initializationVector.Length));

        Buffer.BlockCopy(nonce, 0, vector, 8, nonce.Length);

        return new CtrStreamTransform(cipher, vector);
    }
}


internal sealed class CtrStreamTransform : ICipher
{
    private readonly ICipher2 _crypto;
    private readonly byte[] _vector;

    public CtrStreamTransform(ICipher2 crypto, byte[] initializationVector)
    {
        if (crypto == null)
            throw new ArgumentNullException("crypto");

        if (initializationVector == null)
            throw new ArgumentNullException("initializationVector");

        if (crypto.__GetInputBlockSize() < 0)
            throw new ArgumentException("crypto.keyLengthInBytes < 0", "crypto");

        _crypto = crypto;

        int blockSize = crypto.__GetInputBlockSize();

        _vector = new byte[blockSize];

        // copy initialization vector

        Buffer.BlockCopy(initializationVector, 0, _vector, 0, Math.Min(blockSize, initializationVector.Length));
    }

    int ICipher.Encrypt(int length, byte[] inBytes, int inOffset, byte[] outBytes, int outOffset)
    {
        return CallCryptoCore(length, inBytes, inOffset, outBytes, outOffset);
    }

    int ICipher.Decrypt(int length, byte[] inBytes, int inOffset, byte[] outBytes, int outOffset)
    {
        return CallCryptoCore(length, inBytes, inOffset, outBytes, outOffset);
    }

    private int CallCryptoCore(int length, byte[] inBytes, int inOffset, byte[] outBytes, int outOffset)
    {
        int blockSize = _crypto.__GetInputBlockSize();

        if (inBytes == null)
            throw new ArgumentNullException("inBytes");

        if (outBytes == null)
            throw new ArgumentNullException("outBytes");

        if (inOffset < 0 || inOffset > inBytes.Length - length)
            throw new ArgumentOutOfRangeException("length");

        if (outOffset < 0 || outOffset > outBytes.Length - length)
            throw new ArgumentOutOfRangeException("outOffset");

        byte[] buffer = new byte[blockSize];

        int processed = 0;

        while (processed < length)
        {
            Buffer.BlockCopy(_vector, 0, buffer, 0, blockSize);

            _crypto.__Encrypt(buffer);

            int len = Math.Min(length - processed, blockSize);

            for (int ciphered = 0; ciphered < len; ciphered++)
                buffer[ciphered] ^= inBytes[inOffset + processed + ciphered];

            Buffer.BlockCopy(buffer, 0, outBytes, outOffset + processed, len);

            for (int byteIndex = _vector.Length - 1; byteIndex >= 0; --byteIndex)
            {
                ++_vector[byteIndex];

                if (_vector[byteIndex] != 0)
                    break;
            }

            processed += blockSize;
        }

        return length;
    }
}


internal abstract class AsyncResult<T0> : AsyncResultBase
{
    private T0 _result;


    protected AsyncResult(AsyncCallback callback, object state) : base(callback, state) { }


    public virtual T0 GetResult()
    {
        return _result;
    }

    public void SetResult(T0 result)
    {
        _result = result;

        Complete(null);
    }
}


internal sealed partial class SecureChannelSession : ICommunicationChannelListener, IDisposable
{
    private readonly FrameLimits _limits;
    private readonly ListenerDispatcher _configuration;
    private int _lastPacketSendTime;
    private bool _channelOwner;
    private byte[] _macKey;
    private IDisposable _pingLock;
    private KeepAliveTimer _pingRequest;
    private readonly AtomicSlot<ICommunicationChannel> _communicationChannel = new AtomicSlot<ICommunicationChannel>();
    private readonly AtomicSlot<ICipher2> _cipher = new AtomicSlot<ICipher2>();
    private readonly SlipFrameCodec _packetParser = new SlipFrameCodec();
    private readonly AtomicSlot<Timer> _pingTimer = new AtomicSlot<Timer>();
    private readonly SerialDispatcher _writeDispatcher = new SerialDispatcher();
    private readonly AtomicSlot<KeepAliveTimer> _pendingRequest = new AtomicSlot<KeepAliveTimer>();
    private readonly AtomicSlot<IMessageFactory> _messageFactory = new AtomicSlot<IMessageFactory>();
    private readonly AtomicLong _pingOption = new AtomicLong();

    internal SecureChannelSession(FrameLimits limits, ListenerDispatcher configuration)
    {
        _limits = limits;
        _configuration = configuration;
    }

    ~SecureChannelSession()
    {
        Dispose(false);
    }


    internal FrameLimits GetOwner()
    {
        return _limits;
    }

    internal PingSettings GetPingSettings()
    {
        return new PingSettings(_pingOption.Read());
    }

    internal void SetPingSettings(PingSettings settings)
    {
        lock (_pingOption)
        {
            var sourcePingOption = new PingSettings(_pingOption.Exchange(settings.GetCompressedValue()));

            if (sourcePingOption.Period != settings.Period)
            {
                IDisposable disposable = null;

                try
                {
                    disposable = _writeDispatcher.TryAcquire();

                    if (disposable != null)
                    {
                        StopPingTimer();
                        StartPingTimer();
                    }
                }
                finally
                {
                    if (disposable != null)
                        disposable.Dispose();
                }
            }
        }
    }

    internal IMessageFactory GetMessageFactory()
    {
        return _messageFactory.Get();
    }

    internal void SetMessageFactory(IMessageFactory messageFactory)
    {
        _messageFactory.Set(messageFactory);
    }

    internal ICommunicationChannel GetChannel()
    {
        return _communicationChannel.Get();
    }

    internal ListenerDispatcher GetConfiguration()
    {
        return _configuration;
    }

    internal void SetMacKey(byte[] macKey)
    {
        _macKey = macKey;
    }

    void ICommunicationChannelListener.OnData(object sender, CommunicationChannelDataReceivedEventArgs e)
    {
        ProcessReceivedBytes(e.Buffer, e.Offset, e.Count);
    }

    void ICommunicationChannelListener.OnError(object sender, System.UnhandledExceptionEventArgs e)
    {
        KeepAliveTimer pendingRequest = _pendingRequest.Exchange(null);

        if (pendingRequest != null)
        {
            pendingRequest.Fail(e.ExceptionObject as Exception);

            return;
        }

        GetConfiguration().NotifyError(e.ExceptionObject as Exception);
    }

    void IDisposable.Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    internal void AttachChannel(ICommunicationChannel channel, bool ownsCommChannel)
    {
        bool channelAssigned = false;

        try
        {
            if (!channel.AddListener(this))
                throw new ArgumentException(ErrorMessages.ResourceText18());

            if (!_communicationChannel.CompareAndSet(null, channel))
                throw new InvalidOperationException(ErrorMessages.ResourceText19());

            _channelOwner = ownsCommChannel;
            channelAssigned = true;
        }
        finally
        {
            // rollback
            if (!channelAssigned)
                channel.RemoveListener(this);
        }
    }

    internal void DetachChannel()
    {
        bool isChannelOwner = _channelOwner;

        ICommunicationChannel channel = null;

        try
        {
            channel = _communicationChannel.Exchange(null);
        }
        finally
        {
            if (channel != null)
                channel.RemoveListener(this);
        }

        // should dispose the channel in this case

        if (isChannelOwner)
        {
            var disposable = channel as IDisposable;

            if (disposable != null)
                disposable.Dispose();
        }

        KeepAliveTimer pendingRequest = _pendingRequest.Exchange(null);

        if (pendingRequest != null)
            ThreadPool.QueueUserWorkItem(AbortPendingRequest, pendingRequest);
    }

    internal void SetPendingRequest(KeepAliveTimer request)
    {
        if (!_pendingRequest.CompareAndSet(null, request))
            throw new InternalErrorException(0xA70700);
    }

    internal void ClearPendingRequest(KeepAliveTimer request)
    {
        if (!_pendingRequest.TryUpdate(request, null))
            throw new InternalErrorException(0xA70701);
    }

    internal void WriteToChannel(byte[] buffer, int offset, int count)
    {
        try
        {
            _lastPacketSendTime = GetCurrentTime();

            GetChannel().Write(buffer, offset, count);
        }
        catch (ObjectDisposedException exception)
        {
            // workaround other threads that dispose the underlining socket

            throw new IOException(ErrorMessages.ResourceText17(), exception);
        }
    }

    internal void SetCipherKey(byte[] secretKey)
    {
        if (secretKey != null)
        {
            switch (secretKey.Length)
            {
                case 16:
                case 24:
                case 32:

                    _cipher.Set(new AesEcbBlockCipher(secretKey));

                    return;
            }

            throw new ArgumentException(ErrorMessages.ResourceText22());
        }

        _cipher.Set(null);
    }

    internal bool HasCipher()
    {
        return _cipher.Get() != null;
    }

    internal void AddCloseHandler(Action<IDisposable> action)
    {
        _writeDispatcher.Enqueue(action);
    }

    internal byte[] PrepareOutgoing(byte[] outgoingData)
    {
        outgoingData = CipherHelper.Encrypt(_cipher.Get(), _macKey, outgoingData);

        return SlipFrameCodec.EncodeFrame(outgoingData, true);
    }

    internal void StopPingTimer()
    {
        Timer timer = _pingTimer.Exchange(null);

        if (timer != null)
            timer.Dispose();
    }

    internal void StartPingTimer()
    {
        PingSettings settings = GetPingSettings();

        if (settings.IsDisabled)
            return;

        int period = settings.PeriodMilliseconds;
        int lastPacketSendTime = _lastPacketSendTime;
        int dueTime = 0;

        if (lastPacketSendTime != 0)
        {
            int elapsed = GetCurrentTime() - lastPacketSendTime;

            dueTime = Math.Max(0, period - elapsed);
        }

        Timer newTimer = new Timer(OnPingTimer);

        Timer outdatedTimer = _pingTimer.Exchange(newTimer);

        if (outdatedTimer != null)
            outdatedTimer.Dispose();

        newTimer.Change(dueTime, -1);
    }

    private void RestartPingTimer()
    {
        PingSettings settings = GetPingSettings();

        if (settings.IsDisabled)
            return;

        int period = settings.PeriodMilliseconds;

        Timer newTimer = new Timer(OnPingTimer);

        Timer outdatedTimer = _pingTimer.Exchange(newTimer);

        if (outdatedTimer != null)
            outdatedTimer.Dispose();

        _lastPacketSendTime = GetCurrentTime();

        newTimer.Change(period, -1);
    }

    private void ProcessReceivedBytes(byte[] buffer, int offset, int bytes)
    {
        // read incoming bytes and pass them to packet parser object

        for (int index = offset; index < offset + bytes; ++index)
        {
            _packetParser.PushByte(buffer[index]);

            if (!_packetParser.IsFrameComplete())
                continue;

            // pass complete packet to the handlers

            byte[] completePacket = _packetParser.TakeFrame();

            _packetParser.ResetFrame();

            HandleFrame(completePacket);
        }
    }

    private static int GetCurrentTime()
    {
        int result = Environment.TickCount;
        return result == 0 ? 1 : result;
    }

    private void HandleFrame(byte[] packet)
    {
        packet = CipherHelper.Decrypt(_cipher.Get(), _macKey, packet);

        if (packet == null)
            return;

        byte[] payload = FrameCodec.StripChecksum(packet);

        if (payload == null)
            return;

        switch (payload[0])
        {
            case 0xA0:
            case 0xF0:

                HandleResponse(payload);

                return;

            case 0xC0:

                HandleEnableRequest(payload);

                return;

            case 0xE0:

                HandleDataFrame(payload);

                return;
        }

        GetConfiguration().NotifyError(new NotSupportedException(ErrorMessages.ResourceText24()));
    }

    private void HandleResponse(byte[] payload)
    {
        KeepAliveTimer pendingRequest = _pendingRequest.Exchange(null);

        if (pendingRequest != null)
            pendingRequest.Complete(payload);
    }

    private void HandleEnableRequest(byte[] payload)
    {
        byte[] reply = DispatchMessage(payload) ? FrameCodec.EnableFrame : FrameCodec.DisableFrame;

        byte[] packet = PrepareOutgoing(reply);

        try
        {
            WriteToChannel(packet, 0, packet.Length);
        }
        catch (Exception exception)
        {
            GetConfiguration().NotifyError(exception);
        }
    }

    private void HandleDataFrame(byte[] payload)
    {
        RestartPingTimer();

        DispatchMessage(payload);
    }

    private bool DispatchMessage(byte[] payload)
    {
        IMessageFactory messageFactory = GetMessageFactory();

        if (messageFactory != null)
        {
            IMessage message = FrameCodec.DecodeMessage(messageFactory, payload, false);

            if (message != null)
                return GetConfiguration().DispatchMessage(message);
        }

        return false;
    }

    private void OnPingTimer(object timer)
    {
        if (!_pingTimer.CompareAndSet((Timer)timer, null))
            // new timer was already created
            return;

        if (GetChannel() == null)
            return;

        try
        {
            _pingLock = _writeDispatcher.TryAcquire();

            if (_pingLock != null)
            {
                PingSettings settings = GetPingSettings();

                _pingRequest = new KeepAliveTimer(settings.TimeoutMilliseconds, settings.Retries, new Scheduler(SendPing), new ResultHandler(OnPingCompleted), null);

                SetPendingRequest(_pingRequest);

                _pingRequest.Start();
            }
        }
        catch (Exception exception)
        {
            MessageCodec.DisposeAndClear(ref _pingLock);

            StartPingTimer();

            GetConfiguration().NotifyError(exception);
        }
    }

    private void SendPing(object asyncState, Action<object> continuation, object continuationState)
    {
        byte[] packet = PrepareOutgoing(FrameCodec.ConnectFrame);

        WriteToChannel(packet, 0, packet.Length);

        continuation.Invoke(continuationState);
    }

    private void OnPingCompleted(object asyncState, byte[] response, Exception exception)
    {
        ClearPendingRequest(_pingRequest);

        _pingRequest = null;

        if (exception != null)
            GetConfiguration().NotifyError(exception);

        GetConfiguration().NotifyConnectionState(response != null);

        MessageCodec.DisposeAndClear(ref _pingLock);

        StartPingTimer();
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            StopPingTimer();

            DetachChannel();

            MessageCodec.DisposeAndClear(ref _pingLock);
        }
    }
}


internal sealed partial class ChannelWriter : IChannel, IDisposable
{
    private readonly ChannelHandlerBase _handler;
    private PendingWrite _pendingWrite;

    internal ChannelWriter(ChannelHandlerBase handler)
    {
        _handler = handler;
    }

    ~ChannelWriter()
    {
        Dispose(false);
    }

    internal bool IsTransport(ChannelHandlerBase handler)
    {
        return _handler == handler;
    }

    void IChannel.Terminate(byte[] data, CompletionCallback callback)
    {
        _handler.SendMessage(data, callback);
    }

    void IChannel.Terminate(byte[] data, int offset, int count, ResultCallback<byte[]> callback)
    {
        IDisposable pendingWrite = _pendingWrite;

        if (pendingWrite != null)
            pendingWrite.Dispose();

        _pendingWrite = new PendingWrite(_handler, data, callback);

        _pendingWrite.Start(offset, count);
    }

    void IChannel.Terminate(byte[] data, byte[] response, CompletionCallback callback)
    {
        IDisposable pendingWrite = _pendingWrite;

        if (pendingWrite != null)
            pendingWrite.Dispose();

        _handler.SendMessage(data, response, callback);
    }

    void IDisposable.Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
            MessageCodec.DisposeAndClear(ref _pendingWrite);
    }

    private sealed partial class PendingWrite : IDisposable
    {
        private readonly ChannelHandlerBase _handler;
        private readonly byte[] _frame;
        private readonly ResultCallback<byte[]> _callback;
        private KeepAliveTimer _request;

        internal PendingWrite(ChannelHandlerBase handler, byte[] payload, ResultCallback<byte[]> callback)
        {
            _handler = handler;
            _frame = _handler.CreateFrameWithPayload(payload);
            _callback = callback;
        }

        ~PendingWrite()
        {
            Dispose(false);
        }
    }
}


internal sealed class SlipFrameCodec
{
    private const int MaxFrameLength = 1006;
    private const byte FrameEnd = 0xC0;
    private const byte FrameEscape = 0xDB;
    private const byte EscapedFrameEnd = 0xDC;
    private const byte EscapedFrameEscape = 0xDD;

    private byte[] _buffer;
    private int _length;
    private byte _lastByte;
    private bool _isInvalid = true;

    public SlipFrameCodec() : this(MaxFrameLength)
    {
    }

    internal SlipFrameCodec(int capacity)
    {
        _buffer = new byte[capacity];
    }

    internal bool IsFrameComplete()
    {
        return _lastByte == FrameEnd && _length > 0 && !_isInvalid;
    }

    internal static byte[] EncodeFrame(byte[] data, bool withLeadingEnd)
    {
        int length = data.Length;

        if (length == 0)
            return new byte[] { FrameEnd };

        int position = withLeadingEnd ? 1 : 0;
        int escapeCount = 0;

        for (int index = 0; index < length; index++)
        {
            byte value = data[index];

            if (value == FrameEscape || value == FrameEnd)
                escapeCount++;
        }

        byte[] frame = new byte[position + escapeCount + length + 1];

        if (withLeadingEnd)
            frame[0] = FrameEnd;

        for (int index = 0; index < length; index++)
        {
            byte value = data[index];

            switch (value)
            {
                case FrameEnd:
                    frame[position++] = FrameEscape;
                    frame[position++] = EscapedFrameEnd;
                    continue;

                case FrameEscape:
                    frame[position++] = FrameEscape;
                    frame[position++] = EscapedFrameEscape;
                    continue;
            }

            frame[position++] = value;
        }

        frame[position] = FrameEnd;

        return frame;
    }

    internal byte[] TakeFrame()
    {
        int length = _length;
        byte[] frame = new byte[length];

        if (length > 0)
            Buffer.BlockCopy(_buffer, 0, frame, 0, length);

        return frame;
    }

    internal bool PushByte(byte value)
    {
        if (IsFrameComplete())
            return false;

        byte previous = _lastByte;
        _lastByte = value;

        if (previous == FrameEnd)
            ResetFrame();

        switch (value)
        {
            case FrameEnd:
                _isInvalid |= previous == FrameEscape;
                return true;

            case FrameEscape:
                _isInvalid |= previous == FrameEscape;
                return true;

            case EscapedFrameEnd:
                return Append(previous == FrameEscape ? FrameEnd : EscapedFrameEnd);

            case EscapedFrameEscape:
                return Append(previous == FrameEscape ? FrameEscape : EscapedFrameEscape);

            default:
                _isInvalid |= previous == FrameEscape;
                return Append(value);
        }
    }

    internal void ResetFrame()
    {
        _length = 0;
        _isInvalid = false;
    }

    private bool Append(byte value)
    {
        if (_length >= MaxFrameLength)
        {
            _isInvalid = true;
            return false;
        }

        int newLength = _length + 1;

        if (newLength > _buffer.Length)
            Grow(newLength);

        _buffer[_length] = value;
        _length = newLength;

        return true;
    }

    private void Grow(int minimumLength)
    {
        int size = Math.Max(_buffer.Length << 1, minimumLength);
        byte[] buffer = new byte[size];

        Buffer.BlockCopy(_buffer, 0, buffer, 0, Math.Min(_buffer.Length, size));

        _buffer = buffer;
    }
}


internal sealed class DelayedInvoker
{
    private static readonly List<Timer> _activeTimers = new List<Timer>();
    private readonly CompletionCallback _callback;

    public DelayedInvoker(CompletionCallback callback)
    {
        _callback = callback;
    }

    public void ScheduleOnce(int delayMilliseconds)
    {
        Timer timer = null;

        try
        {
            timer = new Timer(OnTimer);
        }
        finally
        {
            if (timer != null)
            {
                lock (_activeTimers)
                    _activeTimers.Add(timer);

                timer.Change(delayMilliseconds, -1);
            }
        }
    }

    private static void ReleaseTimer(object state)
    {
        Timer timer = (Timer)state;

        timer.Dispose();

        lock (_activeTimers)
            _activeTimers.Remove(timer);
    }

    private void OnTimer(object state)
    {
        ThreadPool.QueueUserWorkItem(ReleaseTimer, state);

        _callback.Invoke(null);
    }
}


internal sealed class AtomicInt
{
    private volatile int _value;

    public AtomicInt(int value)
    {
        _value = value;
    }

    public AtomicInt()
    {
    }

    public int Get()
    {
        return _value;
    }

    public void Set(int value)
    {
        _value = value;
    }

    public bool CompareAndSet(int expected, int value)
    {
        return Interlocked.CompareExchange(ref _value, value, expected) == expected;
    }

    public int Exchange(int value)
    {
        return Interlocked.Exchange(ref _value, value);
    }

    public int GetAndIncrement()
    {
        return Interlocked.Increment(ref _value) - 1;
    }

    public int GetAndDecrement()
    {
        return Interlocked.Decrement(ref _value) + 1;
    }

    public int GetAndAdd(int delta)
    {
        return Interlocked.Add(ref _value, delta) - delta;
    }

    public int IncrementAndGet()
    {
        return Interlocked.Increment(ref _value);
    }

    public int DecrementAndGet()
    {
        return Interlocked.Decrement(ref _value);
    }

    public int AddAndGet(int delta)
    {
        return Interlocked.Add(ref _value, delta);
    }
}
