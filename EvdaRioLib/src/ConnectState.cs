namespace EvdaRioLib {
    /// <summary>
    /// Connection states reported by ConnectStateChanged.
    /// </summary>
    public enum ConnectState {
        Disconnected,   // 연결끊김 (network)
        Connecting,     // 연결중 (network)
        Connected       // 연결됨 (network)
    }
}
