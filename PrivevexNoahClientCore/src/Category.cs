using System;
using ClientIF=Privevex.Noah.ClientIF;
using Data = NoahDataObjects;

namespace Privevex.Noah.ClientCore
{

  /// <summary>
  /// Holds a module category's values, taken from the server's data object by Initialize.
  /// </summary>
  public class ModuleCategory : RemoteByRef, ClientIF.IModuleCategory, IFactory
  {
    #region Private Members

    internal string m_Name;
    internal int m_Code;
    internal int m_Cardinality;
    #endregion

    public void Initialize(object o)
    {
      Data.ModuleCategory mc = (Data.ModuleCategory)o;
      m_Name = mc.Name;
      m_Code = mc.Code;
      m_Cardinality = mc.Cardinality;
    }

    #region IModuleCategory Members
    /// <summary>
    /// Gets the name of the module category
    /// </summary>
    public System.String Name(int InstanceID)
    {
      return m_Name;
    }

    /// <summary>
    /// Gets the category code of the module category
    /// </summary>
    public Int32 Code(int InstanceID)
    {
      return m_Code;
    }

    /// <summary>
    /// Gets the cardinality of the module category
    /// </summary>
    public Int32 Cardinality(int InstanceID)
    {
      return m_Cardinality;
    }
    #endregion
  }

  /// <summary>
  /// Holds an action category's values, taken from the server's data object by Initialize.
  /// </summary>
  public class ActionCategory : RemoteByRef, ClientIF.IActionCategory, IFactory
  {
    #region Private Members

    internal int m_Code;
    internal string m_Description;
    internal int m_Ear;
    internal string m_IconPath;
    internal string m_Name;

    public void Initialize(object o)
    {
      Data.ActionCategory ac = (Data.ActionCategory)o;
      m_Code = ac.Code;
      m_Description = ac.Description;
      m_Ear = ac.Ear;
      m_IconPath = ac.IconPath;
      m_Name = ac.Name;
    }

    #endregion

    #region IActionCategory Members

    public int Code(int InstanceID)
    {
      return m_Code;
    }

    public string Description(int InstanceID)
    {
      return m_Description;
    }

    public int Ear(int InstanceID)
    {
      return m_Ear;
    }

    public string IconPath(int InstanceID)
    {
      return m_IconPath;
    }

    public string Name(int InstanceID)
    {
      return m_Name;
    }
    #endregion
  }

}
