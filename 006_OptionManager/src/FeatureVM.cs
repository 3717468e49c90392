/*
 * Holds one feature's descriptive data and its links to other FeatureVM objects: the features it
 * conflicts with, and two dependency sets named And and Or. Every property is a plain read-write
 * wrapper over its field. Assigned collections are therefore shared by reference, and they stay
 * null until something assigns them.
 */
namespace OptionManager
{
  using System.Collections.Generic;

  public class FeatureVM
  {
    private string id;
    private int robotNumber;
    private string displayName;
    private string type;
    private bool requiresLicense;
    /// <summary>
    /// These collections hold FeatureVM references, so the objects can form a graph that may loop
    /// back on itself, and no copy is made when they are set.
    /// </summary>
    private ICollection<FeatureVM> conflictFeatures;
    private ICollection<FeatureVM> andDepFeatures;
    private ICollection<FeatureVM> orDepFeatures;

    public string ID
    {
      get
      {
        return this.id;
      }

      set
      {
        this.id = value;
      }
    }

    public int RobotNumber
    {
      get
      {
        return this.robotNumber;
      }

      set
      {
        this.robotNumber = value;
      }
    }

    public string DisplayName
    {
      get
      {
        return this.displayName;
      }

      set
      {
        this.displayName = value;
      }
    }

    public string Type
    {
      get
      {
        return this.type;
      }

      set
      {
        this.type = value;
      }
    }

    public bool RequiresLicense
    {
      get
      {
        return this.requiresLicense;
      }

      set
      {
        this.requiresLicense = value;
      }
    }

    public ICollection<FeatureVM> ConflictFeatures
    {
      get
      {
        return this.conflictFeatures;
      }

      set
      {
        this.conflictFeatures = value;
      }
    }

    public ICollection<FeatureVM> AndDepFeatures
    {
      get
      {
        return this.andDepFeatures;
      }

      set
      {
        this.andDepFeatures = value;
      }
    }

    public ICollection<FeatureVM> OrDepFeatures
    {
      get
      {
        return this.orDepFeatures;
      }

      set
      {
        this.orDepFeatures = value;
      }
    }

  }
}
