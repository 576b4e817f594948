/*
 * Caches per-field values of entities, keyed first by field name and then by entity id. It keeps
 * four separate stores: an id list for presence-only marks, and typed maps for object, bool and
 * float values. The private getters create each per-field store on first access, so a lookup on an
 * unknown field creates an empty store and reports a miss. Add methods call the underlying Add
 * directly, while Set methods keep the first value and ignore later ones. Getters return null on a
 * miss.
 */
using System.Collections.Generic;

namespace XPlan.Entities
{
  public class FieldCache
  {
    /// <summary>
    /// Records only which entity ids were marked for a field, with no value, in a list that is
    /// searched linearly.
    /// </summary>
    private IDictionary<string, IList<int>> nullCaches = new SortedDictionary<string, IList<int>>();
    private IDictionary<string, IDictionary<int, object>> objectCaches = new SortedDictionary<string, IDictionary<int, object>>();
    private IDictionary<string, IDictionary<int, bool>> boolCaches = new SortedDictionary<string, IDictionary<int, bool>>();
    private IDictionary<string, IDictionary<int, float>> floatCaches = new SortedDictionary<string, IDictionary<int, float>>();

    /// <summary>
    /// Unlike Set, Add appends without checking, so a repeated id is stored twice; Contains still
    /// reports it.
    /// </summary>
    public void Add(string fieldName, int entityId)
    {
      GetNullCache(fieldName).Add(entityId);
    }

    public void Set(string fieldName, int entityId)
    {
      var cache = GetNullCache(fieldName);


      if (!cache.Contains(entityId))
      {
        cache.Add(entityId);
      }
    }


    public bool Contains(string fieldName, int entityId)
    {
      return GetNullCache(fieldName).Contains(entityId);
    }

    public void AddObjectValue(string fieldName, int entityId, object value)
    {
      // Dictionary Add throws ArgumentException if this entity id already has a value for the
      // field; SetObjectValue accepts repeats instead.
      GetObjectCache(fieldName).Add(entityId, value);
    }

    /// <summary>
    /// Keeps the first stored value, so a second call for the same id with a different value
    /// changes nothing.
    /// </summary>
    public void SetObjectValue(string fieldName, int entityId, object value)
    {
      var cache = GetObjectCache(fieldName);
      if (!cache.ContainsKey(entityId))
      {
        cache.Add(entityId, value);
      }
    }

    public object GetObjectValue(string fieldName, int entityId)
    {
      object result;
      if (GetObjectCache(fieldName).TryGetValue(entityId, out result))
      {
        // A cached null and a miss both come back as null and cannot be told apart.
        return result;
      }
      return null;
    }

    public void AddBoolValue(string fieldName, int entityId, bool value)
    {
      GetBoolCache(fieldName).Add(entityId, value);
    }

    public void SetBoolValue(string fieldName, int entityId, bool value)
    {
      var cache = GetBoolCache(fieldName);
      if (!cache.ContainsKey(entityId))
      {
        cache.Add(entityId, value);
      }
    }

    /// <summary>
    /// Returns bool? so that a cached false is distinct from a miss.
    /// </summary>
    public bool? GetBoolValue(string fieldName, int entityId)
    {
      bool result;
      if (GetBoolCache(fieldName).TryGetValue(entityId, out result))
      {
        return result;
      }
      return null;
    }

    public void AddFloatValue(string fieldName, int entityId, float value)
    {
      GetFloatCache(fieldName).Add(entityId, value);
    }

    public void SetFloatValue(string fieldName, int entityId, float value)
    {
      var cache = GetFloatCache(fieldName);
      if (!cache.ContainsKey(entityId))
      {
        cache.Add(entityId, value);
      }
    }

    public float? GetFloatValue(string fieldName, int entityId)
    {
      float result;
      if (GetFloatCache(fieldName).TryGetValue(entityId, out result))
      {
        return result;
      }
      return null;
    }


    /// <summary>
    /// Asking for an unseen field name inserts an empty store, so even read-only lookups add one
    /// entry per new name.
    /// </summary>
    private IDictionary<int, object> GetObjectCache(string fieldName)
    {
      if (objectCaches.ContainsKey(fieldName))
      {
        return objectCaches[fieldName];
      }
      else
      {
        var cache = new SortedDictionary<int, object>();
        objectCaches.Add(fieldName, cache);
        return cache;
      }
    }

    private IDictionary<int, bool> GetBoolCache(string fieldName)
    {
      if (boolCaches.ContainsKey(fieldName))
      {
        return boolCaches[fieldName];
      }
      else
      {
        var cache = new SortedDictionary<int, bool>();
        boolCaches.Add(fieldName, cache);
        return cache;
      }
    }

    private IDictionary<int, float> GetFloatCache(string fieldName)
    {
      if (floatCaches.ContainsKey(fieldName))
      {
        return floatCaches[fieldName];
      }
      else
      {
        var cache = new SortedDictionary<int, float>();
        floatCaches.Add(fieldName, cache);
        return cache;
      }
    }

    private IList<int> GetNullCache(string fieldName)
    {
      if (nullCaches.ContainsKey(fieldName))
      {
        return nullCaches[fieldName];
      }
      else
      {
        var cache = new List<int>();
        nullCaches.Add(fieldName, cache);
        return cache;
      }
    }
  }
}
