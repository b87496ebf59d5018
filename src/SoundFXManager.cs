/*
 * Builds a name-to-clip lookup once in Awake and plays clips as one-shots on a single AudioSource,
 * scaled by the saved FX volume. Awake also registers PlaySoundUI as UIManager's sound callback,
 * so UIManager.instance must already exist at that point. A reverb level fades toward on or off
 * and only decides whether the reverb filter is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundFXManager : MonoBehaviour
{
    public static SoundFXManager instance;

    public AudioReverbFilter ReverbFilter;

    public AudioClip[] SoundList;
    public AudioClip[] MusicList;

    public AudioSource FXAudioSource;
    public AudioSource MusicAudioSource;

    float ReverbLevel = 0.0f;
    bool bReverbActive;

    Dictionary<string, AudioClip> SoundListDictionary;

    void Awake()
    {
        instance = this;

        SoundListDictionary = new Dictionary<string, AudioClip>();
        foreach (AudioClip SndClip in SoundList)
        {
            // Clips with the same name overwrite each other, so the last one in SoundList wins.
            SoundListDictionary[SndClip.name] = SndClip;
        }

        UIManager.instance.m_PlaySoundCallback = PlaySoundUI;
    }

    // Use this for initialization
    void Start()
    {

    }

    public void PlaySoundUI(string Name, float Volume)
    {
        PlaySound(Name, Volume, true);
    }

    public void PlaySound(string Name, float Volume = 1.0f, bool bUseSaveManagerVolume = true)
    {
        AudioClip Clip;
        SoundListDictionary.TryGetValue(Name, out Clip);
        // Unknown names are logged and nothing is played.
        if (Clip == null)
        {
            Debug.Log("Null sound prefab for: " + Name);
            return;
        }

        float PersistentVolume = 1.0f;
        if (bUseSaveManagerVolume)
        {
            PersistentVolume = SaveManager.instance.GetVolumeFX();
        }

        // For example, a saved FX volume of 0.5 with Volume 0.8 plays at 0.4.
        FXAudioSource.PlayOneShot(Clip, PersistentVolume * Volume);
    }

    public void Reset()
    {

    }

    public AudioClip GetClip(string Name)
    {
        // Unlike PlaySound, this throws KeyNotFoundException for an unknown name.
        return SoundListDictionary[Name];
    }

    public void SetReverbActive(bool bActive)
    {
        bReverbActive = bActive;
    }

    public void Update()
    {
        if (bReverbActive)
        {
            // At 4 per second the level takes 0.25 seconds to sweep between 0 and 1, so after
            // reverb is switched off the filter stays enabled until the level reaches zero.
            ReverbLevel += Time.deltaTime * 4.0f;
        }
        else
        {
            ReverbLevel -= Time.deltaTime * 4.0f;
        }

        ReverbLevel = Mathf.Clamp(ReverbLevel, 0.0f, 1.0f);

        if (ReverbLevel > 0.0f)
        {
            ReverbFilter.enabled = true;
        }
        else
        {
            ReverbFilter.enabled = false;
        }
    }
}
