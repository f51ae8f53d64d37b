/*
 * Adds blocking close helpers to WebsocketClient that stop the connection and then dispose it,
 * logging any exception from either step instead of passing it to the caller.
 */
using System;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Websocket.Client;
using FlexiDesktop.Utils;

namespace FlexiDesktop.Client
{
    public static class WebsocketClientExtensions
    {
        /// <summary>
        /// Uses a normal-closure status with the reason "Closing".
        /// </summary>
        public static void Close(this WebsocketClient client)
        {
            Close(client, System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "Closing");
        }

        public static void Close(this WebsocketClient client, System.Net.WebSockets.WebSocketCloseStatus closeStatus, string closeReason)
        {
            if (client == null) return;
            try
            {
                // Runs Stop on a thread-pool task and blocks until it completes, so an exception
                // from Stop is rethrown here by GetResult.
                Task.Run(() => client.Stop(closeStatus, closeReason)).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                LogUtil.debug("Close() on already-closed/disposed WebsocketClient (ignored): " + e.Message);
            }
            finally
            {
                // Dispose runs even when Stop threw, and its own exception is likewise only
                // logged.
                try
                {
                    client.Dispose();
                }
                catch (Exception e)
                {
                    LogUtil.debug("Dispose() on already-disposed WebsocketClient (ignored): " + e.Message);
                }
            }
        }
    }
}
