/// <summary>
/// Serializable set of three screen size options, one of them named NULL.
/// </summary>
[System.Serializable]
public enum ScreenSize { Default, FIT, NULL }
