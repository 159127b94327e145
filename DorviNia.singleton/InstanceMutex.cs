using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace DorviNia.singleton
{
    /// <summary>
    /// Single-instance check and host over one named-pipe URI; the first launch that finds no
    /// listener is expected to call StartService with the same URI.
    /// </summary>
    public class InstanceMutex
    {
        public static ServiceHost Host;

        public static Boolean IsInstanceRunning(String channelUri, String[] args)
        {
            ChannelFactory<IServiceContract> pipeFactory = new ChannelFactory<IServiceContract>(new NetNamedPipeBinding(), new EndpointAddress(channelUri));

            IServiceContract pipeProxy = pipeFactory.CreateChannel();

            try
            {
                // When this process already hosts the service, the call may reach itself, so the
                // timeout is cut to 1000 ticks (0.1 ms).
                if (Host != null && Host.State == CommunicationState.Opened)
                {
                    ((IContextChannel)pipeProxy).OperationTimeout = TimeSpan.FromTicks(1000);
                }
                // One-way operation: success means the message was dispatched, not that the
                // running instance handled it.
                pipeProxy.Signal(args);
                pipeFactory.Close();
                return true;
            }
            catch (EndpointNotFoundException)
            {
                // No listener at the URI means no instance is running yet.
                return false;
            }
            catch (TimeoutException)
            {
                // The call reached a listener that did not take it in time, such as this
                // process's own host with the cut timeout: an instance is running.
                return true;
            }
            finally
            {
                // Closes the channel with its factory; after a Close this does nothing.
                pipeFactory.Abort();
            }
        }

        /// <summary>
        /// False when the host could not be opened, for example because an instance started at
        /// the same time holds the URI.
        /// </summary>
        public static Boolean StartService(IServiceContract instance, String channelUri)
        {
            Host = new ServiceHost(instance, new Uri[] { new Uri(channelUri) });
            try
            {
                Host.AddServiceEndpoint(typeof(IServiceContract), new NetNamedPipeBinding(), new Uri(channelUri));
                Host.Open();
                return true;
            }
            catch (CommunicationException)
            {
                Host.Abort();
                return false;
            }
        }
    }

    [ServiceContract]
    public interface IServiceContract
    {
        [OperationContract(IsOneWay = true)]
        void Signal(String[] args);
    }
}
