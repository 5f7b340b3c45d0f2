// Stand-in for the sync server's SignalR hub: a tablet's Send reaches every connected tablet as
// ReceiveMessage(null, text), which binds to both handler shapes the app uses.
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace SyncServer
{
    public class SyncHub : Hub
    {
        public Task Send(JsonElement message)
        {
            var text = message.ValueKind == JsonValueKind.String ? message.GetString() : message.GetRawText();
            return Clients.All.SendAsync("ReceiveMessage", null, text);
        }
    }
}
