using DalviTra;
using DalviTraTools;
using GalaSoft.MvvmLight.Messaging;
using NetPadServiceStub;
using System;
using System.Collections.Generic;
using Xunit;

// The plug-in keeps its state in statics (settings, the signed-in user, singletons), as its host does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetPad.Tests
{
    /// <summary>
    /// Each test gets its own NetPad service replacement and a signed-in user, as the host sets them.
    /// </summary>
    public abstract class NetPadTestBase : IDisposable
    {
        private readonly NetPadService service = new NetPadService();
        private readonly object listener = new object();

        protected NetPadTestBase()
        {
            GlobalConfig.NetPadServer = service.Address;
            UserInfo.IfLogin = true;
            UserInfo.User.user_id = "1001";
            UserInfo.Token.access_token = "test-token";
        }

        /// <summary>
        /// The data of every message sent under the id from now on.
        /// </summary>
        protected List<object> Listen(object id)
        {
            List<object> received = new List<object>();
            MessengerHelper.Register(listener, id, msg => received.Add(msg.data));
            return received;
        }

        /// <summary>
        /// The address of a service that has stopped.
        /// </summary>
        protected static string DeadAddress()
        {
            using (NetPadService stopped = new NetPadService())
            {
                return stopped.Address;
            }
        }

        public void Dispose()
        {
            Messenger.Default.Unregister(listener);
            service.Dispose();
        }
    }
}
