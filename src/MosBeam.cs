/*
 * Drives a one-shot beam animation on its own GameObject through a timer that only BeamUpdate
 * advances. SetActive arms the beam with a negative timer so nothing changes during a delay.
 * BeamUpdate then moves the beam down, widens it, narrows it to zero, and finally hides the object
 * and disarms. IsMosVisible returns false only while the beam is armed and has not yet reached the
 * narrowing phase.
 */
using UnityEngine;

public class MosBeam : MonoBehaviour
{
	private float					m_Timer;
	private bool					m_bActive;

	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	private void					Awake()
									{
									m_bActive = false;
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public void						BeamUpdate()
									{
									if(!m_bActive)
										return;
									// Each call adds a fixed 10/60 to the timer regardless of real
									// frame time, so one timer unit equals six calls. The -3 start
									// therefore waits 18 calls, and each 2-unit phase lasts 12
									// calls.
									float Delta = 1.0f / 60.0f;

									m_Timer += Delta * 10.0f;

									if(m_Timer < 0)
										return;

									float ScaleX = 1.0f;
									float YPos = 1024.0f;

									if(m_Timer < 2)
									{
										// Phase one descends at quarter width; for example, a
										// timer of 1 gives Amt 0.5 and YPos 768, placed at local y
										// 748.
										float Amt = m_Timer / 2.0f;
										ScaleX = 0.25f;
										YPos = 1024.0f - (512.0f * Amt);
									}
									else if(m_Timer < 4)
									{
										float Amt = (m_Timer - 2.0f) / 2.0f;
										ScaleX = 0.25f + (1.25f * Amt);
										YPos = 512.0f;
									}
									else if(m_Timer < 6)
									{
										float Amt = (m_Timer - 4.0f) / 2.0f;
										ScaleX = 1.5f - (1.5f * Amt);
										YPos = 512.0f;
									}
									else
									{
										// stop
										gameObject.SetActive(false);
										m_bActive = false;
										return;
									}//if m_Timer <

									gameObject.SetActive(true);
									gameObject.transform.localScale = new Vector3(ScaleX, 1.0f, 1.0f);
									gameObject.transform.localPosition = new Vector3(20.0f, YPos-20.0f, -100.0f);
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public void						SetActive()
									{
									if(m_bActive)
										return;
									m_bActive = true;
									// Calls made while the beam is already armed return above, so
									// a running beam is not restarted.
									m_Timer = -3.0f;
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public bool						IsMosVisible()
									{
									if(!m_bActive)
										return true;
									if(m_Timer >= 4.0f)
										return true;
										return false;
									}
}
