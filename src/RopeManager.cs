/*
 * Loads every rope recording from the binary resource "Shared/Ropes" on Awake and hands them out
 * by exact length and angle through a static instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

class RopeManager : MonoBehaviour{
	
	private static RopeManager m_Instance;
	
	List<RopeRecording> m_Recordings = new List<RopeRecording>();
	
	void Awake()
	{
		m_Instance = this;
		
		TextAsset data = (TextAsset)Resources.Load("Shared/Ropes", typeof(TextAsset));
		// With no resource the list stays empty, so every later lookup returns null.
		if (data == null)
		{
			Debug.Log("Loading ropes failed because file was invalid");
			return;
		}
		System.IO.Stream s = new System.IO.MemoryStream(data.bytes);
		BinaryReader r = new BinaryReader(s);

		// The stream starts with the record count, then each record in the layout
		// RopeRecording.Read expects.
		int NumRecs = r.ReadInt32();
		Debug.Log("Reading " + NumRecs + " ropes");

		for(int i=0; i<NumRecs; i++)
		{
			RopeRecording R = new RopeRecording();
			R.Read(r);
			m_Recordings.Add(R);
		}

		r.Close();
		s.Close();
	}
	
	public static RopeManager instance
	{
		get
		{	
			return m_Instance;
		}	
	}
	
	/// <summary>
	/// Compares floats exactly and returns the first match; callers must pass the same values that
	/// were stored, and must handle null.
	/// </summary>
	public RopeRecording GetRopeRecording(float Length, float Angle)
	{
		foreach(RopeRecording r in m_Recordings)
		{
			if(r.m_Length == Length && r.m_Angle == Angle)
			{
				return r;
			}
		}
	
		Debug.Log("Can't match rope!");
		return null;
	}

	
}
