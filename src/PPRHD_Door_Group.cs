/*
 * Collects the PPRHD_Door components on this object and its children at Awake, then passes group
 * commands to each door: open or close, close-and-lock (animated or instant), restore power,
 * unlock, or set Usable. The methods tagged SLevelScript can be called from level scripts. The
 * list is only rebuilt at Awake or through AddAllChildrenToTheList, so doors added later are not
 * reached until that method is called.
 */
using System.Linq;
using System.Collections.Generic;
using GarleRix.Scripting;
using UnityEngine;

public class PPRHD_Door_Group : MELDEVO_ScriptingEntity_base
{
    public List<PPRHD_Door> Doors;
    
    private void Awake()
    {        
        // Without arguments, GetComponentsInChildren skips inactive children, so doors that are
        // disabled at Awake are left out of the list.
        Doors = GetComponentsInChildren<PPRHD_Door>().ToList();
    }

    [SLevelScript(Category = "Doors")]
    public void OpenAllDoors()
    {
        foreach (PPRHD_Door door in Doors)
        {
            door.DoorOpenSimple(true);
        }
    }

    [SLevelScript(Category = "Doors")]
    public void CloseAndLockAllDoors()
    {
        foreach (PPRHD_Door door in Doors)
        {
            door.DoorCloseAndLock();
        }
    }

    public void CloseAndLockAllDoorsInstant()
    {
        foreach (PPRHD_Door door in Doors)
        {
            door.DoorCloseAndLockInstant();
        }
    }

    [SLevelScript(Category = "Doors")]
    public void OpenCloseAllDoors(bool open)
    {
        foreach (PPRHD_Door door in Doors)
        {
            door.DoorOpenSimple(open);
        }
    }

    [SLevelScript("Restore Power Of All", Category = "Doors", Setter = true)]
    public void RestorePower(bool restore)
    {
        foreach (PPRHD_Door door in Doors)
        {
            door.RestorePower(restore);
        }
    }

    public void UnlockAllDoors()
    {
        foreach (PPRHD_Door door in Doors)
        {
            // Only the Usable flag changes; the door's open state is not touched.
            door.Usable = true;
        }
    }
    
    public void LockAllDoors()
    {
        foreach (PPRHD_Door door in Doors)
        {
            door.Usable = false;
        }
    }
    
    public void CloseAllDoor()
    {
        foreach (PPRHD_Door door in Doors)
        {
            door.DoorClose();
        }
    }
    
    public void DoorUnlockAll()
    {
        foreach (PPRHD_Door door in Doors)
        {
            door.DoorUnlock();
        }
    }

    /// <summary>
    /// Replaces the whole list, discarding anything assigned in the inspector.
    /// </summary>
    public void AddAllChildrenToTheList()
    {
        Doors = GetComponentsInChildren<PPRHD_Door>().ToList();
    }
}
