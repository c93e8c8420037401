/*
 * Runs one request/response exchange with the panel and reduces the reply to a boolean. Process
 * asks a subclass to build the request, sends it with a completion callback, and blocks until that
 * callback has decoded the reply through HandleResponse, recorded the outcome on the shared state
 * object and signalled.
 */
using NLog;
using System;
using Ace;
using Ace.Ats;

namespace DalvaVan.MasterPanel.Integration.MessageProcessors.CommandProcessors
{
    public abstract class CommandProcessor<panelT, stateT> : ICommandProcessor where panelT : ISender where stateT : ICommandStateObject, new()
    {
        protected CommandProcessor(panelT panel, IMessageFactory msgFactory)
        {
            Panel = panel;
            MessageFactory = msgFactory;
            Completion = new CompletionEvent();
            StateObject = new stateT();
        }

        private CommandProcessorSettings _settings;
        protected panelT Panel { get; }
        public CommandProcessorSettings Settings
        {
            // If this is read before being set, it falls back to a 10000 ms timeout with one
            // retry.
            get => _settings ?? (_settings = CommandProcessorSettings.Default());
            set => _settings = value;
        }
        public stateT StateObject { get; set; }
        protected IMessageFactory MessageFactory { get; }
        protected CompletionEvent Completion { get; }

        protected abstract ILogger Logger { get; }

        public virtual bool Process(Func<bool> chainedProcessFunc = null)
        {
            // Resetting first matters: an event still set by an earlier call would let the wait
            // below return before this reply arrives.
            Prepare();

            var request = GetRequest();
            // A null request means nothing is sent and the call reports false.
            if (request == null)
            {
                return false;
            }

            Panel.BeginSend(request, Settings.TimeoutMs, Settings.Retries, OnRequestCompletion, StateObject);

            WaitForCompletion();

            // The chained function runs only after success, and its return value replaces the
            // result.
            if (StateObject.Result && chainedProcessFunc != null)
            {
                StateObject.Result = chainedProcessFunc();
            }

            return StateObject.Result;
        }

        protected abstract IMessage GetRequest();

        protected virtual void Prepare()
        {
            Completion.Reset();
        }

        protected virtual void WaitForCompletion()
        {
            Completion.WaitForCompletion();
        }

        protected virtual void OnRequestCompletion(IAsyncResult ar)
        {
            try
            {
                var response = Panel.EndSend(ar);

                // ar.AsyncState is the StateObject passed to BeginSend, so this writes the value
                // that Process returns.
                var stateObject = (stateT) ar.AsyncState;
                stateObject.Result = HandleResponse(response);
            }
            catch (AtsFaultException ex)
            {
                var stateObject = (stateT)ar.AsyncState;
                stateObject.Result = false;
                Logger.Error($"Fault response {ex.Code}, {ex.Message}");
            }
            catch (Exception ex)
            {
                var stateObject = (stateT) ar.AsyncState;
                stateObject.Result = false;
                Logger.Error(ex);
            }
            finally
            {
                // Setting this in finally releases Process whether the reply was handled, came
                // back as a fault or threw.
                Completion.Set();
            }
        }

        protected abstract bool HandleResponse(IMessage message);

        /// <summary>
        /// True for a reply that is not a status message, or for a status message whose code is ACK.
        /// </summary>
        protected static bool IsAcknowledged(IMessage msg)
        {
            return msg.Info.Id != "status" || (StatusMessageCode) (int) msg.GetProperty("code", 0, typeof(int)) == StatusMessageCode.ACK;
        }
    }
}
