/*
 * Drives test waves on a surface material: each frame it fills two 4x4 matrices with sine or
 * cosine waves or a constant 100 and passes them to the shader, and a GUI button steps through the
 * modes that choose which matrix waves. For a non-water surface the same button also cycles the
 * material through four lava shaders looked up by name.
 */
using UnityEngine;

internal class ShaderTestUpdate : MonoBehaviour
{
    public bool bWater;
    public float xoff;

    public Material m_SurfaceMaterial;

    private float  m_fRot = 0.0f;
    private Matrix4x4 m_OutMat = new Matrix4x4();
    private Matrix4x4 m_OutMat2 = new Matrix4x4();
    private int mode = 0;

    public int CurLavaShader;    

	// Use this for initialization
	void Start () 
    {
	
	}

	// Update is called once per frame
	void Update () 
    {

    float fRot = m_fRot;
    // The base phase advances 1/30 rad per frame, while fRot holds this frame's starting phase.
    m_fRot+=1.0f/30.0f;

    int st;

    // Lava modes run 0 to 15, so dividing by 4 gives cases 0 to 3; mode 9 gives case 2, a constant
    // first matrix and a cosine second one. Water modes are capped at 3 and used directly.
    st = mode / 4;
    if(bWater)
        st = mode;


    // The matrix is filled one column at a time, and each of the 16 entries is 0.25 rad ahead of
    // the previous one, so the values form a travelling wave.
    for(int y=0;y< 4;y++)
        for(int x=0;x< 4;x++)
        {
             switch(st)
             {
             case 0:m_OutMat[x,y] = Mathf.Sin(fRot)*20.0f; m_OutMat2[x,y] = Mathf.Cos(fRot)*20.0f; break;
             case 1:m_OutMat[x,y] = Mathf.Sin(fRot)*20.0f; m_OutMat2[x,y] = 100; break;
             case 2:m_OutMat[x,y] = 100; m_OutMat2[x,y] = Mathf.Cos(fRot)*20.0f; break;
             case 3:m_OutMat[x,y] = 100; m_OutMat2[x,y] = 100; break;
             }

           
            fRot+=1.0f/4.0f;
        }


        m_SurfaceMaterial.SetMatrix("_WaveOffsets",m_OutMat);
        m_SurfaceMaterial.SetMatrix("_WaveOffsets2",m_OutMat2);
	}

    void OnGUI()
    {

        if(GUI.Button(new Rect(10+xoff,10,150,25),"Mode: " + mode))
        {
            // Non-water clicks advance both mode and shader, so the shader changes on every click
            // while the wave case changes every fourth click.
            mode = mode + 1;
            if(mode > 15)
                mode = 0;

            if(bWater)
            {
                if(mode > 3)
                    mode = 0;
            }
            else
            {
                CurLavaShader = CurLavaShader + 1;

                if(CurLavaShader > 3)
                    CurLavaShader = 0;

                switch(CurLavaShader)
                {
                case 0:
                    m_SurfaceMaterial.shader = Shader.Find("Custom/LavaShader");
                    break;
                case 1:
                    m_SurfaceMaterial.shader = Shader.Find("Custom/LavaShader_Test1"); 
                    break;
                case 2:
                    m_SurfaceMaterial.shader = Shader.Find("Custom/LavaShader_Test2");
                    break;
                case 3:
                    m_SurfaceMaterial.shader = Shader.Find("Custom/LavaShader_Test3");
                    break;
                }
            }
        }
    }
}
