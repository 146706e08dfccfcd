using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace PhotoFinish.Storage
{
  /// <summary>
  /// A place a MainRecord can be loaded from and saved to.
  /// </summary>
  public interface StorageStrategy
  {
    void SaveData(MainRecord record);
    void SynchronizeData();
    MainRecord LoadData();
    void DeleteData();
  }

  /// <summary>
  /// The saved game: every RecordWriter's record in one file under the persistent data path. When
  /// there is no such file yet, the older version's save is imported from PlayerPrefs; without either,
  /// a new game starts.
  /// </summary>
  public static class PersistentData
  {
    static List<RecordWriter> _writers = new List<RecordWriter>();
    static bool _dirty;
    static bool _syncingStopped;

    /// <summary>The older version wrote its install date on the first launch.</summary>
    const string LegacySaveKey = "install_date";

    public static string SavePath
    {
      get { return Path.Combine(Application.persistentDataPath, "savegame.json"); }
    }

    /// <summary>
    /// Loads the saved game into the writers, in the order given, and saves it in the current form.
    /// </summary>
    public static void Initialize(params RecordWriter[] writers)
    {
      _writers = new List<RecordWriter>(writers);
      _syncingStopped = false;
      MainRecord record;
      if (File.Exists(SavePath))
      {
        record = JsonConvert.DeserializeObject<MainRecord>(File.ReadAllText(SavePath));
      }
      else if (PlayerPrefs.HasKey(LegacySaveKey))
      {
        Logger.Debug("No saved game yet, importing the older version's save");
        record = new PlayerPrefsStorageStrategy(success => { }).LoadData();
      }
      else
      {
        record = new MainRecord();
      }
      foreach (RecordWriter writer in _writers)
      {
        writer.ReadRecord(record);
      }
      Save();
    }

    /// <summary>
    /// Writes every writer's record now, unless syncing was stopped for debugging.
    /// </summary>
    public static void Save()
    {
      if (_syncingStopped || _writers.Count == 0)
      {
        return;
      }
      MainRecord record = new MainRecord();
      foreach (RecordWriter writer in _writers)
      {
        writer.WriteRecord(record);
      }
      File.WriteAllText(SavePath, JsonConvert.SerializeObject(record, Formatting.Indented));
      _dirty = false;
    }

    /// <summary>
    /// Marks the game as changed; it is written at the next SaveIfDirty, or now when immediate.
    /// </summary>
    public static void SetDirty(bool immediate)
    {
      _dirty = true;
      if (immediate)
      {
        Save();
      }
    }

    public static void SaveIfDirty()
    {
      if (_dirty)
      {
        Save();
      }
    }

    public static void DebugStopSyncing()
    {
      _syncingStopped = true;
    }

    public static void DebugResumeSyncing()
    {
      _syncingStopped = false;
    }
  }
}
