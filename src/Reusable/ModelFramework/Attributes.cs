/*
 * Declares marker attributes for the model framework; only LinkAttribute carries data, an Int32
 * Type that stays -1 unless set.
 */
using System;

namespace Vector.Reusable.ModelFramework
{
  class ModelRootAttribute : Attribute
  {
    public ModelRootAttribute()
      : base()
    {
    }
  }

  class ChildAttribute : Attribute
  {
    public ChildAttribute()
      : base()
    {
    }
  }

  class DumpIdentifierAttribute : Attribute
  {
    public DumpIdentifierAttribute()
      : base()
    {
    }
  }

  class LinkAttribute : Attribute
  {
    public Int32 Type { get; set; }

    public LinkAttribute()
      : base()
    {
      Type = -1;
    }
  }
}
