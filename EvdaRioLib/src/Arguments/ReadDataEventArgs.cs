/*
 * Event data holding one string of received text. It starts empty, and handlers can read the Data
 * property and replace it freely.
 */
namespace EvdaRioLib.Arguments {
	using System;

	public class ReadDataEventArgs : EventArgs {
		// Read data
		private string m_strData;

		//===========================================================
		// 생성자 함수
		//===========================================================

		public ReadDataEventArgs() {
			m_strData = string.Empty;
		}

		//===========================================================
		// "Data" 변수 정보 조회/변경 함수
		//===========================================================

		public string Data {
			get { return m_strData; }
			set { m_strData = value; }
		}
	}
}
