// Stand-in for GTFO-API: the network events and the level-entered event. Packets sent to the other players are
// kept in Sent, where the host's part, acting as the other machine, hands them to the registered handlers.
using SNetwork;

namespace GTFO.API
{
    public static class NetworkAPI
    {
        public static readonly Dictionary<string, Delegate> Events = new();
        public static readonly List<(string Name, object Packet)> Sent = new();

        public static void RegisterEvent<T>(string eventName, Action<ulong, T> onReceive) where T : struct => Events[eventName] = onReceive;

        public static void InvokeEvent<T>(string eventName, T payload, SNet_ChannelType channelType) where T : struct => Sent.Add((eventName, payload));

        public static void Receive(ulong sender, string eventName, object packet) => Events[eventName].DynamicInvoke(sender, packet);
    }

    public static class LevelAPI
    {
        public static event Action OnEnterLevel;
        public static void EnterLevel() => OnEnterLevel?.Invoke();
    }
}
