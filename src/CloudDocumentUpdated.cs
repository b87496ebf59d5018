/// <summary>
/// Called when the cloud copy of the save has been merged in (SaveManager.m_CloudUpdatedCallback); menus refresh in OnCloudSaveUpdated.
/// </summary>
public delegate void CloudDocumentUpdated();
