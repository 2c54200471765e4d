using UnityEngine;

namespace ElreRex.MobConf.Gui {
  /// <summary>
  /// GUI configuration slot
  /// </summary>
  class GuiSlot {
    Rect m_Rect;
    string m_Name = null;
    int m_Type;

    ///<summary>Get the location and size of this GUI slot as Rect</summary>
    public Rect Rect {
      // Rect is a struct, so callers get a copy; changing it leaves this slot unchanged.
      get { return m_Rect; }
    }

    ///<summary>Get the GUI slot configuraiton name</summary>
    public string Name {
      get { return m_Name; }
    }

    ///<summary>Get and set the configuration slot type</summary>
    public int Type {
      get { return m_Type; }
      // Any int is stored as given, with no range check.
      set { m_Type = value; }
    }
  }
}
