using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using EvdaRioLib;
using EvdaRioLib.Arguments;
using EvdaRioLib.Diagnostics;
using EvdaRioLib.Util;
using EvdaRio.Data;
using EvdaRio.Dialogs;
using EvdaRio.Properties;
using OpenNETCF.Desktop.Communication;

namespace EvdaRio
{
	/// <summary>
	/// ScanPro Agent를 시작하는 폼입니다.
	/// </summary>
	public class MainFrame : Form
	{
		#region 상수
		/// <summary>
		/// 클래스 이름
		/// </summary>
		private const string TAG = "MainFrame";
		/// <summary>
		/// 로그 출력 수준
		/// </summary>
		private const int INFO = 1;
		/// <summary>
		/// 로그 출력 수준
		/// </summary>
		private const int DEBUG = 2;
		/// <summary>
		/// 프로그램 환경설정 레지스트리 위치
		/// </summary>
		private const string APP_REG_PATH = @"Software\DRADERIO\ScanPro Agent";
		#region 레지스트리 키 이름
		/// <summary>
		/// 레지스트리 키 이름
		/// </summary>
		private const string KEY_SHOW_LOG_VIEW = @"Show Log View";
		/// <summary>
		/// 레지스트리 키 이름
		/// </summary>
		private const string KEY_LOG_LEVEL = @"Log Level";
		#endregion
		/// <summary>
		/// 서비스 포트
		/// </summary>
		private const int SERVICE_PORT = 52325;
		#region 윈도우 메시지 관련
		/// <summary>
		/// 장치가 추가 또는 제거되었을 때 발생하는 메시지
		/// </summary>
		private const int WM_DEVICECHANGE = 0x0219;
		/// <summary>
		/// 장치 타입 코드
		/// </summary>
		private const int DBT_DEVTYP_PORT = 0x00000003;
		/// <summary>
		/// 장치가 추가 됨
		/// </summary>
		private const int DBT_DEVICEARRIVAL = 0x8000;
		/// <summary>
		/// 장치가 제거됨
		/// </summary>
		private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
		#endregion
		#region 파일 이름 및 확장자
		/// <summary>
		/// RFID_IN 파일 이름
		/// </summary>
		private const string RFID_FILE_IN = @"RFID_SCAN_IN";
		/// <summary>
		/// RFID_OUT 파일 이름
		/// </summary>
		private const string RFID_FILE_OUT = @"RFID_SCAN_OUT";
		/// <summary>
		/// BARCODE_IN 파일 이름
		/// </summary>
		private const string BARCODE_FILE_IN = @"BARCODE_SCAN_IN";
		/// <summary>
		/// BARCODE_OUT 파일 이름
		/// </summary>
		private const string BARCODE_FILE_OUT = @"BARCODE_SCAN_OUT";
		/// <summary>
		/// CSV 파일 확장자
		/// </summary>
		private const string EXT_CSV = @"csv";
		/// <summary>
		/// TXT 파일 확장자
		/// </summary>
		private const string EXT_TXT = @"txt";
		#endregion
		#endregion

		#region 이벤트 핸들러
		/// <summary>
		/// 연결 상태가 변경되었을 때 발생하는 이벤트 핸들러
		/// </summary>
		private EventHandler<ConnectStateChangedEventArgs> m_fnConnectStateChanged;
		/// <summary>
		/// 데이터를 수신하였을 때 발생하는 이벤트 핸들러
		/// </summary>
		private EventHandler m_fnDataReceived;
		/// <summary>
		/// 동작 수행 상태를 조회하는 명령을 수행하였을 때 발생하는 이벤트 핸들러
		/// </summary>
		private EventHandler<CheckStateEventArgs> m_fnCheckState;
		/// <summary>
		/// 연결하는 명령을 수행하였을 때 발생하는 이벤트 핸들러
		/// </summary>
		private EventHandler<CheckStateEventArgs> m_fnConnect;
		/// <summary>
		/// 연결을 종료하는 명령을 수행하였을 때 발생하는 이벤트 핸들러
		/// </summary>
		private EventHandler<CheckStateEventArgs> m_fnDisconnect;
		/// <summary>
		/// 데이터를 조회하는 명령을 수행하였을 때 발생하는 이벤트 핸들러
		/// </summary>
		private EventHandler<ReadDataEventArgs> m_fnReadData;
		/// <summary>
		/// 리스트 작성을 시작하는 명령을 수행하였을 때 발생하는 이벤트 핸들러
		/// </summary>
		private EventHandler<ResultEventArgs> m_fnStartList;
		/// <summary>
		/// 리스트 작성을 종료하는 명령을 수행하였을 때 발생하는 이벤트 핸들러
		/// </summary>
		private EventHandler<ResultEventArgs> m_fnStopList;
		/// <summary>
		/// 리스트를 삭제하는 명령을 수행하였을 때 발생하는 이벤트 핸들러
		/// </summary>
		private EventHandler<ResultEventArgs> m_fnDeleteList; 
		#endregion

		#region 내부 변수
		/// <summary>
		/// 에이전트 서비스 인스턴스
		/// </summary>
		private AgentService m_Service;
		/// <summary>
		/// 장치 관리자 인스턴스
		/// </summary>
		private DeviceManager m_Device;
		/// <summary>
		/// 로그 보기 인스턴스
		/// </summary>
		private LogView m_LogView;
		/// <summary>
		/// 로그 보기를 보여줄지 여부
		/// </summary>
		private bool m_showLogView;
		/// <summary>
		/// 연결 종료를 기다리기 위한 요소
		/// </summary>
		private ManualResetEvent m_Wait; 
		#region 데이터 수신
		/// <summary>
		/// 수신 데이터 버퍼
		/// </summary>
		private StringBuilder m_Buffer;
		#endregion
		#region 통신포트 확인
		/// <summary>
		/// 시리얼 포트 이름 목록
		/// </summary>
		private List<string> m_lstPortNames;
		/// <summary>
		/// 시리얼 포트을 확인하는 스레드 프로시저
		/// </summary>
		private WaitCallback m_fnCheckPortName;
		#endregion
		#region InvokeRequired
		/// <summary>
		/// 연결을 수행하는 대행자
		/// </summary>
		private InvokeHandler m_fnDoConnect;
		/// <summary>
		/// 연결 종료를 수행하는 대행자
		/// </summary>
		private InvokeHandler m_fnDoDisconnect;
		/// <summary>
		/// 사용자 입력 메시지를 보내는 대행자
		/// </summary>
		private Action<string> m_fnSendKeyMessage;
		#endregion
		#region 리스트
		/// <summary>
		/// 리스트
		/// </summary>
		private ListManager m_List;
		#endregion
		#region 파일 공유
		/// <summary>
		/// 원격 장치
		/// </summary>
		private RAPI m_RAPI;
		/// <summary>
		/// 파일 공유를 확인하는 스레드
		/// </summary>
		private Thread m_Thread;
		/// <summary>
		/// 스레드가 동작 중인지 여부
		/// </summary>
		private bool m_isAlive;
		/// <summary>
		/// 원격 장치가 연결되었는지 여부
		/// </summary>
		private bool m_isConnected;
		#endregion 
		#endregion

		#region 인터페이스 구성요소
		/// <summary>
		/// Designer용 필드
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// 작업표시줄 알림 아이콘
		/// </summary>
		private NotifyIcon notifyIcon;
		/// <summary>
		/// 작업표시줄 알림 아이콘을 눌렀을 때 보여줄 팝업 메뉴
		/// </summary>
		private ContextMenuStrip mnuPopup;
		/// <summary>
		/// 연결 메뉴
		/// </summary>
		private ToolStripMenuItem mnuConnect;
		/// <summary>
		/// 설정 메뉴
		/// </summary>
		private ToolStripMenuItem mnuOption;
		/// <summary>
		/// 로그 보기 메뉴
		/// </summary>
		private ToolStripMenuItem mnuShowLog;
		/// <summary>
		/// 프로그램 정보 메뉴
		/// </summary>
		private ToolStripMenuItem mnuAbout;
		/// <summary>
		/// 종료 메뉴
		/// </summary>
		private ToolStripMenuItem mnuExit; 
		#endregion

		#region 생성자 및 소멸자
		/// <summary>
		/// MainFrame 객체를 생성합니다.
		/// </summary>
		public MainFrame()
		{
			InitializeComponent();

			m_showLogView = false;
			
			// The form starts minimized and off the taskbar. The tray icon is its only visible
			// part.
			WindowState = FormWindowState.Minimized;
			ShowInTaskbar = false;
			
			Visible = false;

			notifyIcon.Visible = true;

			// The handlers are kept as fields so that each event handler can pass the same
			// delegate to Invoke when it must rerun on the UI thread.
			m_fnConnectStateChanged = new EventHandler<ConnectStateChangedEventArgs>(Device_ConnectStateChanged);
			m_fnDataReceived = new EventHandler(Device_DataReceived);
			m_fnCheckState = new EventHandler<CheckStateEventArgs>(Service_CheckState);
			m_fnConnect = new EventHandler<CheckStateEventArgs>(Service_Connect);
			m_fnDisconnect = new EventHandler<CheckStateEventArgs>(Service_Disconnect);
			m_fnReadData = new EventHandler<ReadDataEventArgs>(Service_ReadData);
			m_fnStartList = new EventHandler<ResultEventArgs>(Service_StartList);
			m_fnStopList = new EventHandler<ResultEventArgs>(Service_StopList);
			m_fnDeleteList = new EventHandler<ResultEventArgs>(Service_DeleteList);

			m_Service = new AgentService();
			m_Service.CheckState += m_fnCheckState;
			m_Service.Connect += m_fnConnect;
			m_Service.Disconnect += m_fnDisconnect;
			m_Service.ReadData += m_fnReadData;
			m_Service.StartList += m_fnStartList;
			m_Service.StopList += m_fnStopList;
			m_Service.DeleteList += m_fnDeleteList;

			m_Device = new DeviceManager();
			m_Device.ConnectStateChanged += m_fnConnectStateChanged;
			m_Device.DataReceived += m_fnDataReceived;

			// A single LogView instance is created for the whole run and is only shown or hidden
			// after this.
			m_LogView = new LogView();
			m_LogView.FormClosing += new FormClosingEventHandler(LogView_FormClosing);

			notifyIcon.Icon = Resources.TrayIcon_Disconnected;
			
			// The event starts unsignalled, so it is released only by a state change.
			m_Wait = new ManualResetEvent(false);

			m_Buffer = new StringBuilder();
			m_lstPortNames = new List<string>();
			m_fnCheckPortName = new WaitCallback(CheckPortName);

			m_fnDoConnect = new InvokeHandler(Connect);
			m_fnDoDisconnect = new InvokeHandler(Disconnect);
			m_fnSendKeyMessage = new Action<string>(SendKeyMessage);

			m_List = new ListManager();

			ATrace.WriteLine(TAG, INFO, @"INFO. $MainFrame()");
		} 
		#endregion

		#region 구성요소 이벤트 핸들러
		/// <summary>
		/// 폼을 처음 읽을 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 구성요소</param>
		/// <param name="e">이벤트 인자</param>
		private void MainFrame_Load(object sender, EventArgs e)
		{
			// 폼을 숨깁니다.
			Hide();

			// 환경설정을 불러옵니다.
			LoadConfig();

			mnuShowLog.Checked = m_showLogView;

			if (m_showLogView) {
				m_LogView.Show();
			} else {
				m_LogView.Hide();
			}

			// On failure, InitCheckDevice is skipped and m_Thread stays null, which
			// ExitCheckDevice handles at close.
			if (!m_Service.Create(SERVICE_PORT)) {
				ATrace.ErrorLine(TAG, @"ERROR. MainFrame_Load() - Failed to create agent service");

				MessageBox.Show(@"ScanPro Agent Service를 시작하는데 실패하였습니다.", @"오류",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			InitCheckDevice();
			
			ATrace.WriteLine(TAG, INFO, @"INFO. MainFrame_Load()");
		}

		/// <summary>
		/// 폼을 닫기 시작할 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 구성요소</param>
		/// <param name="e">이벤트 인자</param>
		private void MainFrame_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The copy thread is joined first, then the device, service and list are shut down.
			// The configuration is saved last, so the log settings in effect at exit are stored.
			ExitCheckDevice();

			// 장치와 연결을 끊습니다.
			m_Device.Close();
			
			// 에이전트 서비스를 파괴합니다.
			m_Service.Destroy();
			
			// 리스트와 연결을 끊습니다.
			m_List.Dispose();

			// 환경설정을 저장합니다.
			SaveConfig();

			// The tray icon is let go while the message loop still runs; Mono does not dispose the
			// closed form, and the icon's finalizer at exit then hangs or fails on the X connection.
			notifyIcon.Dispose();

			ATrace.WriteLine(TAG, INFO, @"INFO. MainFrame_FormClosing()");
		}

		/// <summary>
		/// 로그 보기 창을 닫기 시작할 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 구성요소</param>
		/// <param name="e">이벤트 인자</param>
		private void LogView_FormClosing(object sender, FormClosingEventArgs e)
		{
			m_showLogView = false;
			mnuShowLog.Checked = m_showLogView;

			m_LogView.Hide();

			// Cancelling the close keeps the single LogView instance alive, so the menu can show
			// it again. Closing it only hides it.
			e.Cancel = true;
		}

		/// <summary>
		/// 작업표시줄 알림 아이콘을 두번 눌렀을 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 구성요소</param>
		/// <param name="e">이벤트 인자</param>
		private void notifyIcon_DoubleClick(object sender, EventArgs e)
		{
			// Double-clicking the tray icon toggles the connection, as the connect menu does.
			if (m_Device.State == ConnectState.Connected) {
				Disconnect();
			} else {
				Connect();
			}
			
			ATrace.WriteLine(TAG, INFO, @"INFO. notifyIcon_DoubleClick()");
		}

		/// <summary>
		/// 연결 메뉴를 눌렀을 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 구성요소</param>
		/// <param name="e">이벤트 인자</param>
		private void mnuConnect_Click(object sender, EventArgs e)
		{
			if (m_Device.State == ConnectState.Connected) {
				Disconnect();
			} else {
				Connect();
			}

			ATrace.WriteLine(TAG, INFO, @"INFO. mnuConnect_Click()");
		}

		/// <summary>
		/// 설정 메뉴를 눌렀을 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 구성요소</param>
		/// <param name="e">이벤트 인자</param>
		private void mnuOption_Click(object sender, EventArgs e)
		{
			// 설정 대화 상자에 연결 설정을 보여줍니다.
			OptionDialog dlg = new OptionDialog();

			if (dlg.ShowDialog() == DialogResult.OK) {
				// Only the list path is applied immediately. Connection settings are read from
				// GlobalData on the next Connect.
				m_List.Path = GlobalData.Path;
			}

			ATrace.WriteLine(TAG, INFO, @"INFO. mnuOption_Click()");
		}

		/// <summary>
		/// 로그 보기 메뉴를 눌렀을 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 구성요소</param>
		/// <param name="e">이벤트 인자</param>
		private void mnuShowLog_Click(object sender, EventArgs e)
		{
			if (m_showLogView) {
				m_showLogView = false;
				mnuShowLog.Checked = m_showLogView;

				m_LogView.Hide();
			} else {
				m_showLogView = true;
				mnuShowLog.Checked = m_showLogView;

				m_LogView.Show();
			}

			ATrace.WriteLine(TAG, INFO, @"INFO. mnuShowLog_Click()");
		}

		/// <summary>
		/// 프로그램 정보 메뉴를 눌렀을 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 구성요소</param>
		/// <param name="e">이벤트 인자</param>
		private void mnuAbout_Click(object sender, EventArgs e)
		{
			// 프로그램 정보 대화 상자에 프로그램 정보 창을 보여줍니다.
			AboutDialog dlg = new AboutDialog();
			dlg.ShowDialog();
			
			ATrace.WriteLine(TAG, INFO, @"INFO. mnuAbout_Click()");
		}

		/// <summary>
		/// 종료 메뉴를 눌렀을 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 구성요소</param>
		/// <param name="e">이벤트 인자</param>
		private void mnuExit_Click(object sender, EventArgs e)
		{
			// 프로그램을 종료할 것인지 묻는 메시지 상자를 보여줍니다.
			DialogResult res = MessageBox.Show(@"ScanPro Agent를 종료하시겠습니까?", 
				@"ScanPro Agent 종료", MessageBoxButtons.YesNo, MessageBoxIcon.Question, 
				MessageBoxDefaultButton.Button1);

			if (res != DialogResult.Yes) {
				return;
			}

			// 폼을 닫습니다.
			Close();
			
			ATrace.WriteLine(TAG, INFO, @"INFO. mnuExit_Click()");
		}
		#endregion

		#region 디바이스 이벤트 핸들러
		/// <summary>
		/// 연결 상태가 변경되었을 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 구성요소</param>
		/// <param name="e">이벤트 인자</param>
		private void Device_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
		{
			if (this.InvokeRequired) {
				// Invoke is synchronous. The handler reruns on the UI thread, which owns the menus
				// and the tray icon, before the device thread continues.
				this.Invoke(m_fnConnectStateChanged, new object[] { sender, e });
				return;
			}

			switch (e.State) {
				case ConnectState.Connected:
					// 연결 메뉴를 활성화합니다.
					mnuConnect.Text = @"연결종료(&D)";
					// The option menu is available only while disconnected, so connection settings
					// cannot change under a live connection.
					mnuConnect.Enabled = true;

					// 설정 메뉴를 비활성화합니다.
					mnuOption.Enabled = false;

					// 작업표시줄 알림 아이콘을 설정합니다.
					notifyIcon.Icon = Resources.TrayIcon_Connected;

					// This releases a service thread waiting in Service_Connect. The Disconnected
					// case below sets it too, so a connect attempt that ends disconnected also
					// wakes the caller.
					m_Wait.Set();
					break;
				case ConnectState.Disconnected:
					// 연결 메뉴를 활성화합니다.
					mnuConnect.Text = @"연결(&C)";
					mnuConnect.Enabled = mnuOption.Enabled = true;

					// 작업표시줄 알림 아이콘을 설정합니다.
					notifyIcon.Icon = Resources.TrayIcon_Disconnected;

					m_Wait.Set();
					break;
			}

			ATrace.WriteLine(TAG, INFO, @"INFO. Device_ConnectStateChanged({0})", e.ToString());
		}

		/// <summary>
		/// 데이터가 수신됐을 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 구성요소</param>
		/// <param name="e">이벤트 인자</param>
		private void Device_DataReceived(object sender, EventArgs e)
		{
			// 수신 데이터를 수신합니다.
			string data = m_Device.Read();
			
			// 수신 데이터를 기록합니다.
			m_List.Write(data);

			// In network keyboard mode, data is typed as keystrokes and never buffered, so
			// Service_ReadData returns nothing for it. The list records data in every mode.
			if (GlobalData.Method == ConnectionMethod.Network && GlobalData.IsKeyboard) {
				// 수신 데이터를 사용자 입력 메시지로 보냅니다.
				// 호출자가 호스트와 다른 스레드면 호스트 스레드에서 처리합니다.
				if (this.InvokeRequired) {
					this.Invoke(m_fnSendKeyMessage, new object[] { data });
				} else {
					SendKeyMessage(data);
				}
			} else {
				// Data arrives on the device's thread and is drained on the UI thread in
				// Service_ReadData, so every access to m_Buffer must hold this lock.
				lock (m_Buffer) {
					// 수신 데이터를 수신 버퍼에 추가합니다.
					m_Buffer.Append(data);
				}
			}

			ATrace.WriteLine(TAG, INFO, @"INFO. Device_DataReceived([{0}])", 
				StringUtil.GetDebug(data));
		}
		#endregion

		#region 기타
		/// <summary>
		/// 데이터를 사용자 입력 메시지 보냅니다.
		/// </summary>
		/// <param name="data">수신 데이터</param>
		private void SendKeyMessage(string data)
		{
			SysUtil.SendKeyMessage(data);
		} 
		#endregion		

		#region 에이전트 서비스 이벤트 핸들러
		/// <summary>
		/// 장치의 동작 수행 상태를 조회할 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 객체</param>
		/// <param name="e">이벤트 인자</param>
		private void Service_CheckState(object sender, CheckStateEventArgs e)
		{
			if (this.InvokeRequired) {
				// Invoke returns only after the UI thread has filled e.State, so the service sees
				// the result when the event returns.
				this.Invoke(m_fnCheckState, new object[] { sender, e });
				return;
			}

			e.State = m_Device.State;
			
			ATrace.WriteLine(TAG, INFO, @"INFO. Service_CheckState()");
		}

		/// <summary>
		/// 연결을 시도할 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 객체</param>
		/// <param name="e">이벤트 인자</param>
		private void Service_Connect(object sender, CheckStateEventArgs e)
		{
			// Connect and the state check must run on the UI thread. The result is read here,
			// after the wait.
			if (this.InvokeRequired) {
				this.Invoke(m_fnConnect, new object[] { sender, e });
				// The service thread blocks here until Device_ConnectStateChanged sets m_Wait for
				// a Connected or Disconnected state, or Connect() sets it when the option dialog
				// is cancelled or the attempt fails at once. The UI branch below resets m_Wait only
				// when the device is disconnected, so if it was already connected, an event left set
				// by an earlier state change lets this wait return at once.
				m_Wait.WaitOne();

				e.State = m_Device.State;
				return;
			}

			if (m_Device.State == ConnectState.Disconnected) {
				// Reset comes before Connect so that the WaitOne in the service-thread branch
				// waits for this attempt's state change and not for one signalled earlier.
				m_Wait.Reset();

				Connect();
			}
			
			ATrace.WriteLine(TAG, INFO, @"INFO. Service_Connect()");
		}

		/// <summary>
		/// 연결을 종료하려할 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 객체</param>
		/// <param name="e">이벤트 인자</param>
		private void Service_Disconnect(object sender, CheckStateEventArgs e)
		{
			if (this.InvokeRequired) {
				this.Invoke(m_fnDisconnect, new object[] { sender, e });

				return;
			}
			
			// Disconnect closes the device synchronously, so no wait on m_Wait is needed. e.State
			// is written only when a disconnect was actually performed.
			if (m_Device.State != ConnectState.Disconnected) {
				Disconnect();

				e.State = m_Device.State;
			}

			ATrace.WriteLine(TAG, INFO, @"INFO. Service_Disconnect()");
		}

		/// <summary>
		/// 데이터를 읽으려할 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 객체</param>
		/// <param name="e">이벤트 인자</param>
		private void Service_ReadData(object sender, ReadDataEventArgs e)
		{
			if (this.InvokeRequired) {
				this.Invoke(m_fnReadData, new object[] { sender, e });
				return;
			}

			// While the device is not connected, e.Data is left as the caller set it and the
			// buffer keeps its contents.
			if (m_Device.State == ConnectState.Connected) {
				// The read and the clear share one lock. Data appended on the device thread
				// between ToString and Remove would otherwise be dropped.
				lock (m_Buffer) {
					e.Data = m_Buffer.ToString();
					m_Buffer.Remove(0, m_Buffer.Length);
				}
			}
			
			ATrace.WriteLine(TAG, INFO, @"INFO. Service_ReadData()");
		}

		/// <summary>
		/// 리스트 작성을 시작하려할 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 객체</param>
		/// <param name="e">이벤트 인자</param>
		private void Service_StartList(object sender, ResultEventArgs e)
		{
			if (this.InvokeRequired) {
				this.Invoke(m_fnStartList, new object[] { sender, e });
				return;
			}

			// List operations require a connected device. Otherwise e.Result is false and the list
			// is left untouched.
			if (m_Device.State != ConnectState.Connected) {
				e.Result = false;

				ATrace.ErrorLine(TAG, @"ERROR. Service_StartList() - Failed to not connected");
				return;
			}

			if (!m_List.Start()) {
				e.Result = false;

				ATrace.ErrorLine(TAG, @"ERROR. Service_StartList() - Failed to start list");
				return;
			}

			e.Result = true;
			ATrace.WriteLine(TAG, INFO, @"INFO. Service_StartList()");
		}

		/// <summary>
		/// 리스트 작성을 종료하려할 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 객체</param>
		/// <param name="e">이벤트 인자</param>
		private void Service_StopList(object sender, ResultEventArgs e)
		{
			if (this.InvokeRequired) {
				this.Invoke(m_fnStopList, new object[] { sender, e });
				return;
			}

			if (m_Device.State != ConnectState.Connected) {
				e.Result = false;

				ATrace.ErrorLine(TAG, @"ERROR. Service_StopList() - Failed to not connected");
				return;
			}

			m_List.Stop();

			e.Result = true;
			ATrace.WriteLine(TAG, INFO, @"INFO. Service_StopList()");
		}

		/// <summary>
		/// 리스트를 삭제하려할 때 발생하는 이벤트 핸들러입니다.
		/// </summary>
		/// <param name="sender">이벤트를 발생시킨 객체</param>
		/// <param name="e">이벤트 인자</param>
		private void Service_DeleteList(object sender, ResultEventArgs e)
		{
			if (this.InvokeRequired) {
				this.Invoke(m_fnDeleteList, new object[] { sender, e });
				return;
			}

			if (m_Device.State != ConnectState.Connected) {
				e.Result = false;

				ATrace.ErrorLine(TAG, @"ERROR. Service_DeleteList() - Failed to not connected");
				return;
			}

			m_List.Delete();

			e.Result = true;
			ATrace.WriteLine(TAG, INFO, @"INFO. Service_DeleteList()");
		}
		#endregion

		#region 내부 메소드
		/// <summary>
		/// 연결을 수행합니다.
		/// </summary>
		private void Connect()
		{
			// Both menus are disabled while a connection is attempted. They are re-enabled here on
			// cancel or failure, and by Device_ConnectStateChanged on success.
			mnuConnect.Enabled = mnuOption.Enabled = false;

		    // A missing port name or address opens the option dialog first. Cancelling it aborts
		    // the connection attempt.
		    if ((GlobalData.Method == ConnectionMethod.SerialPort && string.IsNullOrEmpty(GlobalData.PortName))
		        || (GlobalData.Method == ConnectionMethod.Network && string.IsNullOrEmpty(GlobalData.Address)))
		    {
		        OptionDialog dlg = new OptionDialog();
                if (dlg.ShowDialog() != DialogResult.OK)
		        {
		            mnuConnect.Enabled = mnuOption.Enabled = true;
		            // No state change follows a cancel, so the waiting host call is released here.
		            m_Wait.Set();

                    ATrace.WriteLine(TAG, INFO, @"INFO. mnuConnect_Click() - Canceled connect");
                    return;
                }
            }

			switch (GlobalData.Method) {
				case ConnectionMethod.SerialPort:
					if (!m_Device.ConnectSerial(GlobalData.GetSerialPort())) {
						ATrace.ErrorLine(TAG, 
						   @"ERROR. mnuConnect_Click() - Failed to connect serial port [{0}]", 
						   GlobalData.PortName);

						mnuConnect.Enabled = mnuOption.Enabled = true;
						m_Wait.Set();
						return;
					}
					break;
				case ConnectionMethod.Network:
					if (!m_Device.ConnectNetwork(GlobalData.Address, GlobalData.Port, 
						GlobalData.Password, GlobalData.IsAutoReconnect)) {
						ATrace.ErrorLine(TAG, 
							@"ERROR. mnuConnect_Click() - Failed to connect nework [{0}:{1}]", 
							GlobalData.Address, GlobalData.Port);
						
						mnuConnect.Enabled = mnuOption.Enabled = true;
						m_Wait.Set();
						return;
					}
					break;
				default:
					ATrace.ErrorLine(TAG,
						@"ERROR. mnuConnect_Click() - Failed to invalid connection method [{0}]",
						GlobalData.Method);
					m_Wait.Set();
					break;
			}
		}

		/// <summary>
		/// 연결을 종료합니다.
		/// </summary>
		private void Disconnect()
		{
			mnuConnect.Enabled = mnuOption.Enabled = false;

			m_Device.Close();

			mnuConnect.Text = @"연결(&C)";
			// The menu and icon are reset directly here, not only through the Disconnected event,
			// which sets the same values.
			mnuConnect.Enabled = mnuOption.Enabled = true;
			notifyIcon.Icon = Resources.TrayIcon_Disconnected;
		}

		/// <summary>
		/// 환경설정을 불러옵니다.
		/// </summary>
		private void LoadConfig()
		{
			try {
				// 레지스트리 에디터를 엽니다.
				using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(APP_REG_PATH)) {
					// 로그 보기를 보여줄지 여부를 레지스트리에서 읽습니다. 기본값은 false입니다.
					m_showLogView = (int)regKey.GetValue(KEY_SHOW_LOG_VIEW, 0) > 0;
					ATrace.WriteLine(TAG, DEBUG, @"LOAD. Show Log View : {0}", m_showLogView);

					// 로그 출력 수준을 레지스트리에서 읽습니다. 기본값은 3입니다.
					ATrace.Level = (int)regKey.GetValue(KEY_LOG_LEVEL, 3);
					ATrace.WriteLine(TAG, DEBUG, @"LOAD. Log Level : {0}", ATrace.Level);

					// 레지스트리 에디터를 닫습니다.
					regKey.Close();
				}
			} catch (Exception e) {
				ATrace.ErrorLine(TAG, e, @"ERROR. LoadConfig() - Failed to load configuration");

				// 로그 보기는 보여주지 않습니다.
				m_showLogView = false;

				// 로그 출력 수준을 기본값으로 설정합니다.
				ATrace.Level = 3;
			}

			// 장치와 연결 환경설정을 불러옵니다.
			GlobalData.LoadData();

			// 리스트를 작성할 경로를 설정합니다.
			m_List.Path = GlobalData.Path;

			ATrace.WriteLine(TAG, INFO, @"INFO. LoadConfig()");
		}

		/// <summary>
		/// 환경설정을 저장합니다.
		/// </summary>
		private void SaveConfig()
		{
			try {
				// 레지스트리 작성기를 엽니다.
				using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(APP_REG_PATH)) {
					// 로그 보기를 보여줄지 여부를 레지스트리에 씁니다.
					regKey.SetValue(KEY_SHOW_LOG_VIEW, (m_showLogView) ? 1 : 0);
					ATrace.WriteLine(TAG, DEBUG, @"SAVE. Show Log View : {0}", m_showLogView);

					// 로그 출력 수준을 레지스트리에 씁니다.
					regKey.SetValue(KEY_LOG_LEVEL, ATrace.Level);
					ATrace.WriteLine(TAG, DEBUG, @"SAVE. Log Level : {0}", ATrace.Level);

					// 레지스트리 작성기를 닫습니다.
					regKey.Close();
				}
			} catch (Exception e) {
				ATrace.ErrorLine(TAG, e, @"ERROR. SaveConfig() - Failed to save configuration");
			}

			// 장치와 연결 환경설정을 저장합니다.
			GlobalData.SaveData();

			ATrace.WriteLine(TAG, INFO, @"INFO. SaveConfig()");
		}

		/// <summary>
		/// 시리얼 포트을 확인/수정합니다.
		/// </summary>
		private void FillPortName()
		{
		    ManagementObjectSearcher objSearcher = null;
		    ManagementObjectCollection objCollection = null;
            string objName = string.Empty;

	        // Get is retried every 100 ms with no limit until it returns a collection. The
	        // caller's thread stays here until then.
	        while (null == objCollection)
	        {
	            objSearcher =
	                new ManagementObjectSearcher(@"root\CIMV2",
	                    @"SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");
	            try
	            {
	                objCollection = objSearcher.Get();
	            }
	            catch (Exception)
	            {
	                objCollection = null;
	                objSearcher.Dispose();
	                Thread.Sleep(100);
	            }
	        }

            // 리스트를 초기화 합니다.
            m_lstPortNames.Clear();

			foreach (ManagementObject obj in objCollection) {
				try {
					// 장치 이름을 가져옵니다.
					objName = obj["Name"].ToString();
				} catch (Exception) {
					continue;
				}

				// 시리얼 포트이면 리스트에 시리얼 포트 이름을 추가합니다.
				if (objName.LastIndexOf(@"(COM") >= 0 && !m_lstPortNames.Contains(objName)) {
					m_lstPortNames.Add(objName);
					ATrace.WriteLine(TAG, DEBUG, @"$$$ ADD PORT NAME : {0}", objName);
				}
			}
			objCollection.Dispose();
			objSearcher.Dispose();

			ATrace.WriteLine(TAG, INFO, @"INFO. FillPortName()");
		}

		/// <summary>
		/// 시리얼 포트을 확인합니다.
		/// </summary>
		/// <param name="state">스레드 풀에 전달되는 스레드 안전 개체</param>
		private void CheckPortName(object state)
		{
			// Two removals close together queue two checks; they take turns on the port list.
			lock (m_lstPortNames) {
				FillPortName();

				// 연결 시리얼 포트가 리스트에 없으면 연결 종료합니다.
				if (!m_lstPortNames.Contains(GlobalData.PortName)) {
					if (this.InvokeRequired) {
						// Disconnect touches menus and the tray icon, so it must run on the UI thread.
						this.Invoke(m_fnDoDisconnect);
					} else {
						Disconnect();
					}
				}
			}

			ATrace.WriteLine(TAG, INFO, @"INFO. CheckPortName()");
		}
		#endregion

		#region 윈도우 메시지 처리기
		/// <summary>
		/// 윈도우 메시지를 처리하기 위한 메소드입니다.
		/// </summary>
		/// <param name="m">처리할 윈도우 메시지</param>
		protected override void WndProc(ref Message m)
		{
			// 연결 방법이 시리얼 포트이고, 시스템에 변화가 있을때 확인합니다.
			if (GlobalData.Method == ConnectionMethod.SerialPort && m.Msg == WM_DEVICECHANGE)
			{
				int type;

				switch (m.WParam.ToInt32()) {
					case DBT_DEVICEARRIVAL:
						// Offset 4 of DEV_BROADCAST_HDR is dbch_devicetype, after the 4-byte
						// dbch_size. Only port devices are handled.
						type = Marshal.ReadInt32(m.LParam, 4);
						if (type == DBT_DEVTYP_PORT) {
							ATrace.WriteLine(TAG, INFO, @"EVENT. WM_DEVICECHANGE [DBT_DEVICEARRIVAL]");
						}
						break;
					case DBT_DEVICEREMOVECOMPLETE:
						type = Marshal.ReadInt32(m.LParam, 4);
						if (type == DBT_DEVTYP_PORT) {
							// The WMI query in FillPortName can retry indefinitely, so it runs on
							// the thread pool to keep the message loop responsive.
							ThreadPool.QueueUserWorkItem(m_fnCheckPortName);

							ATrace.WriteLine(TAG, INFO, @"EVENT. WM_DEVICECHANGE [DBT_DEVICEREMOVECOMPLETE]");
						}
						break;
				}
			}			
			
			// Every message, including the WM_DEVICECHANGE ones handled above, is still passed to
			// the base form.
			base.WndProc(ref m);
		} 
		#endregion

		#region 파일 공유
		/// <summary>
		/// 파일을 공유할 스레드를 초기화 합니다.
		/// </summary>
		private void InitCheckDevice()
		{
			// The run flag is set before the thread starts, so a close right after load still ends
			// it. ExitCheckDevice stops it only while m_Thread is non-null and alive.
			m_isAlive = true;
			m_isConnected = false;

			try {
				m_Thread = new Thread(new ThreadStart(DeviceCheckProc));
				m_Thread.Start();
			} catch (Exception e) {
				ATrace.ErrorLine(TAG, e, @"ERROR. InitCheckDevice() - Failed to create check device thread");
				return;
			}

			ATrace.WriteLine(TAG, INFO, @"INFO. InitCheckDevice()");
		}

		/// <summary>
		/// 파일을 공유할 스레드를 해제합니다.
		/// </summary>
		private void ExitCheckDevice()
		{
			if (null == m_Thread) {
				return;
			}

			if (m_Thread.IsAlive) {
				m_isAlive = false;
				// m_isAlive is checked once per loop pass, so Join waits for any copy in progress
				// or a sleep of up to 500 ms.
				m_Thread.Join();
			}

			m_Thread = null;
			
			ATrace.WriteLine(TAG, INFO, @"INFO. ExitCheckDevice()");
		}

		/// <summary>
		/// 스레드 프로시저입니다.
		/// </summary>
		private void DeviceCheckProc()
		{
			// ExitCheckDevice clears the flag to end the loop.
			m_isConnected = false;

			string[] files = { RFID_FILE_IN, RFID_FILE_OUT, BARCODE_FILE_IN, BARCODE_FILE_OUT };
			string[] exts = { EXT_CSV, EXT_TXT };

			ATrace.WriteLine(TAG, INFO, @"+++ INFO. DeviceCheckProc()");
			
			m_RAPI = new RAPI();

			while (m_isAlive) {
				try {
					if (!m_RAPI.DevicePresent) {
						m_isConnected = false;
						Thread.Sleep(500);
						continue;
					}
					
					// m_isConnected stays true after a finished copy pass until DevicePresent
					// turns false, so files are copied once per docking. A failed copy or connect
					// clears it and the next loop pass retries without sleeping.
					if (m_RAPI.Connected || m_isConnected) {
						Thread.Sleep(500);
						continue;
					}

					try {
						m_RAPI.Connect();
					} catch (Exception e) {
						m_isConnected = false;

						ATrace.ErrorLine(TAG, e, @"ERROR. DeviceCheckProc() - Failed to connect device");
						continue;
					}

					m_isConnected = true;

					// The local folder is recreated on each pass if it has been removed.
					if (!Directory.Exists(GlobalData.LocalPath)) {
						Directory.CreateDirectory(GlobalData.LocalPath);
					}
					
					// One timestamp is shared by every file copied in this pass, so files from the
					// same docking carry the same suffix.
					DateTime now = DateTime.Now;

					foreach (string file in files) {
						foreach (string ext in exts) {
							// A false result disconnects the device and clears m_isConnected, so
							// the whole pass is retried on a later loop pass.
							if (!CopyRemoteFile(file, ext, now)) {
								try
								{
									m_RAPI.Disconnect();
								}
								catch (Exception e)
								{
									ATrace.ErrorLine(TAG, e, @"ERROR. DeviceCheckProc() - Failed to disconnect device");
								}
								m_isConnected = false;
							}
						}
					}

					try {
						m_RAPI.Disconnect();
					} catch (Exception e) {
						ATrace.ErrorLine(TAG, e, @"ERROR. DeviceCheckProc() - Failed to disconnect device");
					}
				} catch (Exception e) {
					m_isConnected = false;
					
					ATrace.ErrorLine(TAG, e, @"ERROR. DeviceCheckProc() - Failed to unknown error");
					Thread.Sleep(500);
				}
			}

			m_isConnected = false;
			
			ATrace.WriteLine(TAG, INFO, @"--- INFO. DeviceCheckProc()");
		}

		/// <summary>
		/// 파일을 공유합니다.
		/// </summary>
		/// <param name="fileName">파일 이름</param>
		/// <param name="ext">파일 확장자</param>
		/// <param name="now">공유 시간</param>
		/// <returns>성공이면 true, 실패면 false</returns>
		private bool CopyRemoteFile(string fileName, string ext, DateTime now)
		{
			// For example, "RFID_SCAN_IN" with "csv" becomes
			// LocalPath\RFID_SCAN_IN_yyyyMMdd_HHmmss.csv. The remote path below is
			// RemotePath\RFID_SCAN_IN.csv.
			string localFile = string.Format(@"{0}\{1}_{2}.{3}",
				GlobalData.LocalPath, fileName, now.ToString("yyyyMMdd_HHmmss"), ext);
			string remoteFile = string.Format(@"{0}\{1}.{2}", GlobalData.RemotePath, fileName, ext);

			// A file absent on the device counts as success, so it does not trigger a disconnect.
			if (!m_RAPI.DeviceFileExists(remoteFile)) {
				return true;
			}

			try {
				// A failure to delete the local file is only logged, because the copy below
				// overwrites it anyway.
				if (File.Exists(localFile)) {
					File.Delete(localFile);
				}
			} catch (Exception e) {
				ATrace.ErrorLine(TAG, e, @"ERROR. CopyRemoteFile([{0}], [{1}], {2}) - Failed to delete local file",
					fileName, ext, now.ToString(@"yyyy-MM-dd HH:mm:ss"));
			}

			try {
				m_RAPI.CopyFileFromDevice(localFile, remoteFile, true);
			} catch (Exception e) {
				ATrace.ErrorLine(TAG, e, @"ERROR. CopyRemoteFile([{0}], [{1}], {2}) - Failed to copy remote file",
					fileName, ext, now.ToString(@"yyyy-MM-dd HH:mm:ss"));
				return false;
			}
						
			try {
				// The device file is removed only after a successful copy. If this delete fails,
				// the method still returns true and the file remains on the device for the next
				// docking.
				m_RAPI.DeleteDeviceFile(remoteFile);
			} catch (Exception e) {
				ATrace.ErrorLine(TAG, e, @"ERROR. CopyRemoteFile([{0}], [{1}], {2}) - Failed to delete remote file",
					fileName, ext, now.ToString(@"yyyy-MM-dd HH:mm:ss"));
			}

			ATrace.WriteLine(TAG, INFO, @"INFO. CopyRemoteFile([{0}], [{1}], {2})",
				fileName, ext, now.ToString(@"yyyy-MM-dd HH:mm:ss"));
			
			return true;
		} 
		#endregion

		#region 인터페이스 구성요소 자동 코드

		/// <summary>
		/// 사용되는 모든 리소스를 정리합니다.
		/// </summary>
		/// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// 구성요소의 폼을 초기화합니다.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainFrame));
			this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.mnuPopup = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.mnuConnect = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuOption = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuShowLog = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuAbout = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripSeparator mnuSep1 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripSeparator mnuSep2 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripSeparator mnuSep3 = new System.Windows.Forms.ToolStripSeparator();
			this.mnuPopup.SuspendLayout();
			this.SuspendLayout();
			// 
			// mnuSep1
			// 
			mnuSep1.Name = "mnuSep1";
			mnuSep1.Size = new System.Drawing.Size(228, 6);
			// 
			// mnuSep2
			// 
			mnuSep2.Name = "mnuSep2";
			mnuSep2.Size = new System.Drawing.Size(228, 6);
			// 
			// mnuSep3
			// 
			mnuSep3.Name = "mnuSep3";
			mnuSep3.Size = new System.Drawing.Size(228, 6);
			// 
			// notifyIcon
			// 
			this.notifyIcon.ContextMenuStrip = this.mnuPopup;
			this.notifyIcon.Text = "ScanPro Agent";
			this.notifyIcon.Visible = true;
			this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
			// 
			// mnuPopup
			// 
			this.mnuPopup.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuConnect,
            mnuSep1,
            this.mnuOption,
            this.mnuShowLog,
            mnuSep2,
            this.mnuAbout,
            mnuSep3,
            this.mnuExit});
			this.mnuPopup.Name = "mnuPopup";
			this.mnuPopup.Size = new System.Drawing.Size(232, 132);
			// 
			// mnuConnect
			// 
			this.mnuConnect.Name = "mnuConnect";
			this.mnuConnect.Size = new System.Drawing.Size(231, 22);
			this.mnuConnect.Text = "연결(&C)";
			this.mnuConnect.Click += new System.EventHandler(this.mnuConnect_Click);
			// 
			// mnuOption
			// 
			this.mnuOption.Name = "mnuOption";
			this.mnuOption.Size = new System.Drawing.Size(231, 22);
			this.mnuOption.Text = "설정(&O)";
			this.mnuOption.Click += new System.EventHandler(this.mnuOption_Click);
			// 
			// mnuShowLog
			// 
			this.mnuShowLog.Name = "mnuShowLog";
			this.mnuShowLog.Size = new System.Drawing.Size(231, 22);
			this.mnuShowLog.Text = "로그 보기(&L)";
			this.mnuShowLog.Click += new System.EventHandler(this.mnuShowLog_Click);
			// 
			// mnuAbout
			// 
			this.mnuAbout.Name = "mnuAbout";
			this.mnuAbout.Size = new System.Drawing.Size(231, 22);
			this.mnuAbout.Text = "ScanPro Agent에 대하여...(&A)";
			this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
			// 
			// mnuExit
			// 
			this.mnuExit.Name = "mnuExit";
			this.mnuExit.Size = new System.Drawing.Size(231, 22);
			this.mnuExit.Text = "종료(&X)";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// MainFrame
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.ClientSize = new System.Drawing.Size(284, 261);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MainFrame";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "ScanPro Agent";
			this.TransparencyKey = System.Drawing.Color.FromArgb(224, 224, 224);
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.Load += new System.EventHandler(this.MainFrame_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFrame_FormClosing);
			this.mnuPopup.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		#region 대리자
		/// <summary>
		/// 대행자
		/// </summary>
		public delegate void InvokeHandler();
		#endregion
	}
} 
