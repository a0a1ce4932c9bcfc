using UnityEngine;

public class Tile : MonoBehaviour
{
    /// <summary>
    /// Максимальное количество объектов в одной ячейке.
    /// </summary>
    public const int MAX_OBJECTS = 4;

    /// <summary>
    /// Свойство <c>Normal</c> Ячейка не пустая и не заблокированная.
    /// </summary>
    public bool IsNormal { get { return !IsBlank && !IsBlocked; } }

    /// <summary>
    /// Заблокированная ячейка. Не отображается.
    /// </summary>
    public bool IsBlank;

    /// <summary>
    /// Заблокированная ячейка. Отображается, но занять ее нельзя.
    /// </summary>
    public bool IsBlocked;

    /// <summary>
    /// Объекты на ячейке
    /// </summary>
    protected Transform[] objects;

    void Awake()
    {
        // Flags are read only here, so they must be set before Awake; blank and blocked tiles keep
        // objects null.
        if(!IsBlank  && !IsBlocked )
            objects = new Transform[Tile.MAX_OBJECTS];
    }
    protected virtual void OnDestroy()
    {
        if(objects == null)
            return;
        for(int i=0; i < Tile.MAX_OBJECTS; i++)
        {
            if (objects[i] != null)
            {
                // The tile owns its pieces: destroying it destroys their GameObjects too.
                Destroy(objects[i].gameObject);
            }
        }
    }

    /// <summary>
    /// Layer must be 0 to MAX_OBJECTS-1 on a normal tile, or indexing throws; the same holds for
    /// the methods below.
    /// </summary>
    public Transform GetObject(int layer)
    {
        return objects[layer];
    }

    public void SetObject(Transform cube,int layer)
    {
        objects[layer] = cube;

    }

    public bool IsEmpty()
    {
        for (int i = 0; i < Tile.MAX_OBJECTS; i++)
        {
            if (objects[i] != null)
                return false;
        }
        return true;
    }

    public bool IsEmpty(int layer)
    {
        return objects[layer] == null;
    }
}
