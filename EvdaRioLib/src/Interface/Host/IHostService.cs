/*
 * Declares connect, disconnect, state check, data read and list start, stop and delete operations.
 */
namespace EvdaRioLib.Interface.Host {
	internal interface IHostService {
		ConnectState CheckState();
		ConnectState Connect();
		ConnectState Disconnect();
		string ReadData();
		bool StartList();
		bool StopList();
		bool DeleteList();
	}
}
