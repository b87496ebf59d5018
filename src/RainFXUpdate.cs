/*
 * Drives a fixed row of 50 blue rain particles by hand, moving each one down a little on every
 * render instead of letting the particle system simulate them.
 */
using UnityEngine;

class RainFXUpdate : MonoBehaviour
{
	private ParticleSystem.Particle[] m_Points;
	void Start()
	{		
		m_Points = new ParticleSystem.Particle[50];
		for(int i=0; i<50; i++)
		{	
			// Gives x positions from -625 to 600, 25 units apart.
			float f = (float)(i-25);
			m_Points[i].position = new Vector3( f*25,0,0);
			m_Points[i].color = new Color(0,0,1);
			m_Points[i].size = 10.1f;
		}
			
	}
	
	void OnWillRenderObject()
	{
        for (int i = 0; i < 50; i++)
        {
            Vector3 pos = m_Points[i].position;
            // A fixed step per render, not scaled by frame time.
            pos.y -= 0.1f;
            m_Points[i].position = pos;
        }

        particleSystem.SetParticles(m_Points, m_Points.Length);

	}

}
