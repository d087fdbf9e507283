/*
 * Counts seconds down once per second into a label, formatted as HH:mm:ss unless another format is
 * set.
 */
using UnityEngine;

public class TimeCountdown : MonoBehaviour {
	public StringIDLabel m_labelTimeTxt;
	private int	m_n32Time;
	private string	m_strFormat = "HH:mm:ss";
	
	public int NowTime
	{
		get
		{
			return m_n32Time;
		}
	}
	
	public void setTime(int time)
	{
		// Cancels any running tick so repeated calls never stack; negative input starts at 0.
		if(IsInvoking("UpdateTime"))
		{
			CancelInvoke("UpdateTime");
		}
		
		m_n32Time = time;
		if(m_n32Time < 0)
		{
			m_n32Time = 0;
		}

		if(m_labelTimeTxt != null)
		{
			m_labelTimeTxt.text = Common.SecondToStrTime(m_n32Time, m_strFormat);
		}
		
		InvokeRepeating("UpdateTime", 1f, 1f);
	}
	
	public void setTime(int time, string format)
	{
		m_strFormat = format;
		setTime(time);
	}

	private void UpdateTime()
	{
		// Stops only after passing zero: starting at 3, the ticks show 2, 1 and 0, and the fourth
		// tick clamps to 0 and cancels.
		m_n32Time--;

		if(m_n32Time < 0)
		{
			m_n32Time = 0;
			CancelInvoke("UpdateTime");
		}

		if(m_labelTimeTxt != null)
		{
			m_labelTimeTxt.text = Common.SecondToStrTime(m_n32Time, m_strFormat);
		}
	}
}
