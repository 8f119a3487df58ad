/*
 * Carries a connection state and an optional error text as event data. Both are fixed at
 * construction and read-only afterwards, and ToString adds the error in brackets only when it is
 * non-empty.
 */
namespace EvdaRioLib.Arguments {
	using System;

	public class ConnectStateChangedEventArgs : EventArgs {
		// State
		private ConnectState m_State;
		// Error
		private string m_strError;

		//===========================================================
		// 생성자 함수
		//===========================================================

		public ConnectStateChangedEventArgs(ConnectState state) {
			m_State = state;
			m_strError = string.Empty;
		}

		public ConnectStateChangedEventArgs(ConnectState state, string error) {
			m_State = state;
			m_strError = error;
		}

		//===========================================================
		// "State", "Error" 변수 정보 조회 함수
		//===========================================================

		public ConnectState State {
			get { return m_State; }
		}

		public string Error {
			get { return m_strError; }
		}

		//===========================================================
		// "ToString" 함수
		//===========================================================

		public override string ToString() {
			// Example: Disconnected with error "timeout" prints "Disconnected, [timeout]", and
			// with no error just "Disconnected". A null error passed to the second constructor
			// also gives the short form.
			if (!string.IsNullOrEmpty(m_strError))
				return string.Format("{0}, [{1}]", m_State, m_strError);
			else
				return string.Format("{0}", m_State);
		}
	}
}
