/*
 * Builds one combined mesh for a run of level objects, with one textured quad per collectable, and
 * keeps a parallel Collectable array. Index i owns vertices 4i..4i+3 and triangle entries
 * 6i..6i+5. Create must run first; RemoveCollectableFromMesh hides a quad by making its triangles
 * degenerate, and RestoreCollectableFromMesh rebuilds them from the untouched first index. Skull
 * and final-puzzle pickups also own a halo GameObject, which Remove and Kill destroy and Restore
 * recreates for skulls only. ResetSkullsDayCharms re-applies saved collection state to the
 * existing mesh.
 */
using UnityEngine;
using System.Collections.Generic;
public class CollectableGroup
{
    /// <summary>
    /// Array index matches quad order in m_RenderMesh.
    /// </summary>
    public Collectable[] m_CollectableList;
    public Mesh m_RenderMesh;

    public CollectableGroup()
    {
    }
    /// <summary>
    /// Destroys the mesh and all halo objects, then nulls both references, so no other method may
    /// be called afterwards until Create runs again.
    /// </summary>
    public void Kill()
    {
        GameObject.Destroy(m_RenderMesh);

        foreach (Collectable c in m_CollectableList)
            if (c.m_BackgroundFX != null)
            {
                GameObject.Destroy(c.m_BackgroundFX);
                c.m_BackgroundFX = null;
            }        
        
        m_CollectableList = null;
        m_RenderMesh = null;
    }
    /// <summary>
    /// Sets each skull and day charm's collected flag from the saved state. Uncollected ones get
    /// their quad back, and skulls also get their halo; collected ones leave the mesh as it is.
    /// </summary>
    public void ResetSkullsDayCharms(bool bSkullAlreadyCollected,bool bDayCharmAlreadyCollected)
    {
        int Count = m_CollectableList.Length;
        for (int i = 0; i < Count;i++)
        {
            Collectable CurCollectableData = m_CollectableList[i];
            switch (CurCollectableData.m_Type)
            {
                case eCollectableType.daycharm:
                    if (bDayCharmAlreadyCollected)
                    {
                        CurCollectableData.m_bCollected = true;
                    }
                    else
                    {
                        CurCollectableData.m_bCollected = false;
                        RestoreCollectableFromMesh(i);
                    }
                    break;
                case eCollectableType.skull:
                    if (bSkullAlreadyCollected)
                    {
                        CurCollectableData.m_bCollected = true;
                    }
                    else
                    {
                        CurCollectableData.m_bCollected = false;
                        RestoreCollectableFromMesh(i);
                    }
                    break;
            }
        }
    }
	/// <summary>
	/// Reads ObjectRunLength entries from ObjectList starting at StartIdx. GroupNumCoins counts
	/// every coin, while GroupNumSkulls counts only skulls not yet collected.
	/// </summary>
	public void Create(Map BaseMap, List<LevelComponentObject> ObjectList, int StartIdx, int ObjectRunLength, bool bSkullAlreadyCollected, bool bDayCharmAlreadyCollected, out int GroupNumCoins, out int GroupNumSkulls)
    {
		GroupNumCoins = 0;
		GroupNumSkulls = 0;
        m_CollectableList = new Collectable[ObjectRunLength];

        Vector3[] newVertices;
        Vector2[] newUV;
        int[] newTriangles;

        newVertices = new Vector3[ObjectRunLength * 4];
        newUV = new Vector2[ObjectRunLength * 4];
        newTriangles = new int[ObjectRunLength * 6];

        // The UV rectangle and depth carry over between loop passes and are overwritten per type
        // below.
        float baseU0 = 0f;
        float baseU1 = 0.5f;
        float baseV0 = 1f;
        float baseV1 = 0.5f;
        float z = 450f;

        float baseX = 0f;
        float baseY = 0f;
        float w = 40f;
        float h = 40f;

        int ArrayOffsetA = 0;
        int ArrayOffsetB = 0;
        int ArrayOffsetC = 0;
        for (int i = StartIdx; i < StartIdx + ObjectRunLength; i++)
        {
            LevelComponentObject ObjectData = ObjectList[i];
            Collectable CurCollectableData = new Collectable();
            // The gameplay position stays in level units, shifted by a quarter of the quad size:
            // an object at (100, 50) gives m_Pos (110, 40).
            CurCollectableData.m_Pos = new Vector2(ObjectData.m_X + w/4, ObjectData.m_Y - 20 + h/4);
            CurCollectableData.m_bCollected = false;

            // Render coordinates are doubled and Y is negated, so the same object gets a quad
            // spanning x 200..240 and y -60..-100.
            baseX = ObjectData.m_X * 2f;
            baseY = -(ObjectData.m_Y - 20) * 2f;

            // Collectable Type.
            if (ObjectData.m_Type != "null")
            {
                Helpers.LogError("Collectable type not recognised: " + ObjectData.m_Type + " - name:" + ObjectData.m_Name);
                Helpers.AddError("Collectable type not recognised: " + ObjectData.m_Type + " - name:" + ObjectData.m_Name);
            }
			
            try
            {
                // The "type" attribute defaults to "coin" and is parsed case-insensitively; any
                // parse failure falls back to a coin.
                CurCollectableData.m_Type = (eCollectableType)System.Enum.Parse(typeof(eCollectableType), ObjectData.GetAttributeString("type", "coin").ToLower(),true);
            }
            catch
            {
                Helpers.LogError("Collectable type not recognised: " + ObjectData.GetAttributeString("type", "coin"));
                Helpers.AddError("Collectable type not recognised: " + ObjectData.GetAttributeString("type", "coin"));
                CurCollectableData.m_Type = eCollectableType.coin;
            }

            switch(CurCollectableData.m_Type)
            {
                case eCollectableType.coin:
                    baseU0 = 0f;
                    baseU1 = 0.078125f;
                    baseV0 = 1f;
                    baseV1 = 0.84375f;
                    z = 460f;
					GroupNumCoins++;
                    break;
                // Already-collected day charms and skulls share one alternate sprite region and
                // sit at depth 450 instead of 460 or 462.
                case eCollectableType.daycharm:
                    if (bDayCharmAlreadyCollected)
                    {
                        CurCollectableData.m_bCollected = true;
                        baseU0 = 0.859375f;
                        baseU1 = 0.9375f;
                        baseV0 = 0.84375f;
                        baseV1 = 0.6875f;
                        z = 450f;
                    }
                    else
                    {
                        baseU0 = 0.078125f;
                        baseU1 = 0.15625f;
                        baseV0 = 0.84375f;
                        baseV1 = 0.6875f;
                        z = 460f;
                    }
                     break;

                case eCollectableType.skull:
                    if (bSkullAlreadyCollected)
                    {
                        CurCollectableData.m_bCollected = true;
                        baseU0 = 0.859375f;
                        baseU1 = 0.9375f;
                        baseV0 = 0.84375f;
                        baseV1 = 0.6875f;
                        z = 450f;
                    }
                    else
                    {
                        baseU0 = 0f;
                        baseU1 = 0.078125f;
                        baseV0 = 0.6875f;
                        baseV1 = 0.53125f;
                        z = 462f;
						GroupNumSkulls++;
                        // The halo is centred on the quad at baseX + 20, baseY - 20 and depth z +
                        // 5; its position is stored so Restore can recreate it.
                        CurCollectableData.m_BackgroundFX = GamePrefabStore.instance.CreatePrefab("pfbFXSkullHalo", false);
                        CurCollectableData.m_BackgroundFXPos = new Vector3(baseX + (w / 4 * 2), baseY - (h / 4 * 2), z + 5);
                        CurCollectableData.m_BackgroundFX.transform.position = CurCollectableData.m_BackgroundFXPos;
                    }
                    break;
                case eCollectableType.finalpuzzlepickup:
                    baseU0 = 0f;
                    baseU1 = 0.078125f;
                    baseV0 = 0.53125f;
                    baseV1 = 0.375f;
                    z = 462f;
                    CurCollectableData.m_BackgroundFX = GamePrefabStore.instance.CreatePrefab("pfbFXSkullHalo", false);
                    CurCollectableData.m_BackgroundFXPos = new Vector3(baseX + (w / 4 * 2), baseY - (h / 4 * 2), z + 5);
                    CurCollectableData.m_BackgroundFX.transform.position = CurCollectableData.m_BackgroundFXPos;
                    break;
            }

            // Add Collectable.
            m_CollectableList[i-StartIdx] = CurCollectableData;
            // Add verts for collectable.
            newVertices[ArrayOffsetA + 0] = new Vector3(baseX, baseY, z);
            newVertices[ArrayOffsetA + 1] = new Vector3(baseX, baseY - h, z);
            newVertices[ArrayOffsetA + 2] = new Vector3(baseX + w, baseY - h, z);
            newVertices[ArrayOffsetA + 3] = new Vector3(baseX + w, baseY, z);
            // Quad corners go top-left, bottom-left, bottom-right, top-right in render space, and
            // the UVs follow that order, so (U0, V0) lands on the top-left corner.
            newUV[ArrayOffsetB + 0] = new Vector2(baseU0, baseV0);
            newUV[ArrayOffsetB + 1] = new Vector2(baseU0, baseV1);
            newUV[ArrayOffsetB + 2] = new Vector2(baseU1, baseV1);
            newUV[ArrayOffsetB + 3] = new Vector2(baseU1, baseV0);

            // Add Triangle.
            newTriangles[ArrayOffsetC + 0] = 0 + ArrayOffsetA;
            // Each quad's two triangles reuse the 0-1-2 and 0-3-2 pattern, offset by the quad's
            // first vertex index.
            newTriangles[ArrayOffsetC + 1] = 1 + ArrayOffsetA;
            newTriangles[ArrayOffsetC + 2] = 2 + ArrayOffsetA;
            newTriangles[ArrayOffsetC + 3] = 0 + ArrayOffsetA;
            newTriangles[ArrayOffsetC + 4] = 3 + ArrayOffsetA;
            newTriangles[ArrayOffsetC + 5] = 2 + ArrayOffsetA;

            // Offsets advance by 4 vertices, 4 UVs and 6 triangle indices per collectable.
            ArrayOffsetA+=4;
            ArrayOffsetB+=4;
            ArrayOffsetC+=6;
        }
        Mesh NewMesh = new Mesh();
        NewMesh.vertices = newVertices;
        NewMesh.uv = newUV;
        NewMesh.triangles = newTriangles;
        // Normals and bounds are computed once here; later edits touch only the triangle array.
        NewMesh.RecalculateNormals();
        NewMesh.RecalculateBounds();
        m_RenderMesh = NewMesh;
    }
    /// <summary>
    /// Every triangle index of the quad is set to its first vertex, so both triangles have zero
    /// area and draw nothing while the vertex data stays intact. Mesh.triangles returns a copy, so
    /// the edited array must be assigned back.
    /// </summary>
    public void RemoveCollectableFromMesh(int Index)
    {
        // Collapse four verts down to just being one.
        int Index0 = Index * 6;
        int[] TriArray = m_RenderMesh.triangles;
        int Collapsed = TriArray[Index0];        
        for (int i = 1; i < 6; i++)
            TriArray[Index0 + i] = Collapsed;
        m_RenderMesh.triangles = TriArray;

        if (m_CollectableList[Index].m_BackgroundFX != null)
        {
            GameObject.Destroy(m_CollectableList[Index].m_BackgroundFX);
            m_CollectableList[Index].m_BackgroundFX = null;
        }
    }
    public void RestoreCollectableFromMesh(int Index)
    {
        int Index0 = Index * 6;
        int[] TriArray = m_RenderMesh.triangles;
        // Remove never changes the first index, so it still equals 4 * Index and the quad's
        // pattern can be rebuilt from it; restoring a visible quad leaves it unchanged.
        int Collapsed = TriArray[Index0];// +0

        TriArray[Index0 + 1] = Collapsed + 1;
        TriArray[Index0 + 2] = Collapsed + 2;
        TriArray[Index0 + 3] = Collapsed + 0;
        TriArray[Index0 + 4] = Collapsed + 3;
        TriArray[Index0 + 5] = Collapsed + 2;
        
        m_RenderMesh.triangles = TriArray;

        // Only skulls get their halo recreated, and only when none exists.
        if (m_CollectableList[Index].m_Type == eCollectableType.skull && m_CollectableList[Index].m_BackgroundFX == null)
        {
            m_CollectableList[Index].m_BackgroundFX = GamePrefabStore.instance.CreatePrefab("pfbFXSkullHalo", false);
            m_CollectableList[Index].m_BackgroundFX.transform.position = m_CollectableList[Index].m_BackgroundFXPos;
        }
    }
}
