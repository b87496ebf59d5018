/*
 * Records a replay ghost as per-frame position and sprite state, up to six minutes at 60 frames
 * per second. AddPosition appends frames, and GetFrameInfo reads one back with a fade value for
 * the first and last 20 frames. GetCompressedData and SetFromCompressedData turn the frames into
 * and out of a gzip byte stream. Before compressing, the frames are delta-encoded and split into
 * separate X, Y and flag planes, and loading reverses both steps. Costume key, name and colour
 * flag are held only in this object and are not part of the compressed bytes.
 */
using System;
using UnityEngine;
using System.IO;

public class GhostData
{
    /// <summary>
    /// Three ushorts per frame, holding X, Y and packed sprite data; the buffer is allocated once
    /// and reused by Reset.
    /// </summary>
    private ushort[] m_Data;
    private int m_NumFrames;
    private int m_CostumeKey;
    private string m_Name;
    private bool m_bCreateColourFromName = true;

    public GhostData()
    {
        Reset();
    }
    public int GetCostumeKey()
    {
        return m_CostumeKey;
    }
    public void SetCostumeKey(int Key)
    {
        m_CostumeKey = Key;
    }
    public int GetMaxFrames()
    {
        // 360 seconds at 60 frames per second gives 21,600 frames.
        int MaxGhostLengthInSeconds = 60 * 6;
        return (MaxGhostLengthInSeconds * 60);
    }
    public int GetNumFrames()
    {
        return m_NumFrames;
    }
    public string GetName()
    {
        return m_Name;
    }
    public float GetTime()
    {
        // Assumes 60 recorded frames per second, so 1,800 frames is 30 seconds.
        return ((float)m_NumFrames / 60f);
    }
    public void SetName(string Name)
    {
        m_Name = Name;
    }
    public bool GetCreateColourFromName()
    {
        return m_bCreateColourFromName;
    }
    public void SetCreateColourFromName(bool bCreateColourFromName)
    {
        m_bCreateColourFromName = bCreateColourFromName;
    }
    /// <summary>
    /// Clears the frame count but keeps the buffer, which is allocated only on the first call.
    /// </summary>
    public void Reset()
    {
        m_NumFrames = 0;
        m_bCreateColourFromName = true;

        if (m_Data == null)
        {
            int ArraySize = GetMaxFrames() * 3;
            m_Data = new ushort[ArraySize];

        }
    }
    /// <summary>
    /// Frames past the maximum are dropped, and positions are truncated to whole units. Flag word
    /// layout: bits 0-7 hold UFrame, VFrame starts at bit 8, bit 14 is set for negative gravity and
    /// bit 15 when facing right. UFrame 3, VFrame 2, facing right with positive gravity gives
    /// 0x8203.
    /// </summary>
    public void AddPosition(float X, float Y, int UFrame, int VFrame, bool bFacingRight, bool bGravityPositive)
    {
        if (m_NumFrames >= GetMaxFrames())
            return;

        int Idx = m_NumFrames * 3;
        ushort uX = (ushort)X;
        ushort uY = (ushort)Y;
        ushort uData = (ushort)UFrame;
        uData |= (ushort)(VFrame << 8);
        if (bFacingRight)
            uData |= 0x8000;
        if (!bGravityPositive)
            uData |= 0x4000;
        m_Data[Idx] = uX;
        m_Data[Idx + 1] = uY;
        m_Data[Idx + 2] = uData;

        m_NumFrames++;
    }
    /// <summary>
    /// Out-of-range indices are clamped to the first or last frame; an empty ghost returns zeros
    /// with TimeValue 0.
    /// </summary>
    public void GetFrameInfo(int FrameIdx, out float X, out float Y, out int fU, out int fV, out bool bFacingRight, out bool bGravityPositive,out float TimeValue)
    {
        
        X = 0; Y = 0;
        fU = 0; fV = 0;
        TimeValue = 1f;
        if (m_NumFrames == 0)
        {
            bFacingRight = true;
            bGravityPositive = true;
            TimeValue = 0;
            return;
        }
        if (FrameIdx < 0)
            FrameIdx = 0;
        if (FrameIdx >= m_NumFrames)
            FrameIdx = m_NumFrames - 1;

        // Max fade out time of 20 frames at the end.
        if (FrameIdx >= (m_NumFrames - 20))
        {
            // With 100 frames, frame 80 gives 1 and frame 99 gives 0, so the ghost fades out over
            // its last 20 frames. For ghosts shorter than 40 frames this branch takes precedence
            // over the fade-in.
            TimeValue = ((float)FrameIdx - (float)(m_NumFrames - 20)) / 19f;
            if (TimeValue < 0f)
                TimeValue = 0f;
            if (TimeValue > 1f)
                TimeValue = 1f;
            TimeValue = 1f - TimeValue;
        }
        // Max fade in time of 20 frames at the start.
        else if (FrameIdx < 20)
        {
            // Frame 10 gives 10/19, about 0.53, and frame 19 reaches 1.
            TimeValue = ((float)FrameIdx) / 19f;
        }
        int Idx = FrameIdx * 3;
        X = m_Data[Idx];
        Y = m_Data[Idx + 1];
        ushort uData = m_Data[Idx + 2];
        // Reads back the layout written by AddPosition, keeping six bits of VFrame.
        fU = uData & 0xff;
        fV = (uData >> 8) & 0x3f;
        if ((uData & 0x8000) != 0)
            bFacingRight = true;
        else
            bFacingRight = false;
        if ((uData & 0x4000) != 0)
            bGravityPositive = false;
        else
            bGravityPositive = true;
    }
    /// <summary>
    /// Works in place on m_Data, subtracting from the end backwards so each previous value is still
    /// absolute when used. Ushort wrap-around keeps this reversible: X values 100, 103, 101 become
    /// 100, 3, 65534.
    /// </summary>
    private ushort[] GetDeltaData()
    {
        for (int i = m_NumFrames - 1; i > 0; i--)
        {
            m_Data[(i) * 3 + 0] -= m_Data[(i - 1) * 3 + 0];
            m_Data[(i) * 3 + 1] -= m_Data[(i - 1) * 3 + 1];
            m_Data[(i) * 3 + 2] -= m_Data[(i - 1) * 3 + 2];

        }
        // Transposes into planes, all X deltas, then all Y, then all flags, which groups similar
        // values for gzip.
        ushort[] DeltaData = new ushort[m_NumFrames * 3];
        for (int i = 0; i < m_NumFrames; i++)
        {
            DeltaData[i + (m_NumFrames * 0)] = m_Data[i * 3 + 0];
            DeltaData[i + (m_NumFrames * 1)] = m_Data[i * 3 + 1];
            DeltaData[i + (m_NumFrames * 2)] = m_Data[i * 3 + 2];
        }
        // Prefix sums undo the subtraction, so m_Data holds absolute frames again when the method
        // returns.
        for (int i = 1; i < m_NumFrames; i++)
        {
            m_Data[(i) * 3 + 0] += m_Data[(i - 1) * 3 + 0];
            m_Data[(i) * 3 + 1] += m_Data[(i - 1) * 3 + 1];
            m_Data[(i) * 3 + 2] += m_Data[(i - 1) * 3 + 2];
        }
        return DeltaData;
    }
    /// <summary>
    /// The frame count comes from the byte count at six bytes per frame. The planes are read back
    /// into interleaved frames, then summed to rebuild absolute values.
    /// </summary>
    private void ConvertFromDeltaData(byte[] RunData, int bytesRead)
    {
        m_NumFrames = bytesRead / 6;
        for (int i = 0; i < m_NumFrames; i++)
        {
            int BaseDataOffset0 = i + (m_NumFrames * 0);
            int BaseDataOffset1 = i + (m_NumFrames * 1);
            int BaseDataOffset2 = i + (m_NumFrames * 2);
            m_Data[i * 3 + 0] = BytesToShort(RunData, BaseDataOffset0);
            m_Data[i * 3 + 1] = BytesToShort(RunData, BaseDataOffset1);
            m_Data[i * 3 + 2] = BytesToShort(RunData, BaseDataOffset2);

        }
        for (int i = 1; i < m_NumFrames; i++)
        {
            m_Data[(i) * 3 + 0] += m_Data[(i - 1) * 3 + 0];
            m_Data[(i) * 3 + 1] += m_Data[(i - 1) * 3 + 1];
            m_Data[(i) * 3 + 2] += m_Data[(i - 1) * 3 + 2];
        }
    }
    /// <summary>
    /// Offset is a ushort index into the byte array; the low byte comes first, matching
    /// Buffer.BlockCopy output on little-endian platforms.
    /// </summary>
    private ushort BytesToShort(byte[] RunData, int Offset)
    {
        Offset *= 2;
        ushort uData = (ushort)(RunData[Offset + 1] << 8);
        uData |= RunData[Offset];
        return uData;
    }
    public void SetFromCompressedData(byte[] InputData)
    {
        MemoryStream inputstreamth = new MemoryStream(InputData);
        ICSharpCode.SharpZipLib.GZip.GZipInputStream thestreamth = new ICSharpCode.SharpZipLib.GZip.GZipInputStream(inputstreamth);
        byte[] RawRunData = new byte[GetMaxFrames() * 6];

        // The buffer size caps a loaded ghost at the maximum frame count.
        int bytesRead = thestreamth.Read(RawRunData, 0, RawRunData.Length);

        ConvertFromDeltaData(RawRunData, bytesRead);
    }
    public byte[] GetCompressedData()
    {
        // Get Raw Data..
        byte[] RawRunData = new byte[m_NumFrames * 6];
        // BlockCopy copies the ushort planes as raw bytes, two per value.
        System.Buffer.BlockCopy(GetDeltaData(), 0, RawRunData, 0, m_NumFrames * 6);
        
        MemoryStream outputstreamth = new MemoryStream();
        ICSharpCode.SharpZipLib.GZip.GZipOutputStream thestreamth = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(outputstreamth);
        // 9 is SharpZipLib's highest compression level.
        thestreamth.SetLevel(9);
        // Closing the gzip stream below writes its trailer before the bytes are taken, and
        // MemoryStream.ToArray still works after close.
        thestreamth.Write(RawRunData, 0, RawRunData.Length);

        // flush and write all the compressed data to the filestream
        thestreamth.Close();

        // Get Compressed Output.
        return outputstreamth.ToArray();
    }

}
