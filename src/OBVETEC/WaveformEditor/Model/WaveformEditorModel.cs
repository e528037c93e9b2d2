/*
 * Root waveform editor model: owns a list of partial models, an undo action manager and a random
 * Guid id created per instance. Loading parses XML with DTD processing prohibited, passes the
 * document to ModelReader.DeSerialize, and then either clears the partial models on failure or
 * clears the undo history on success. Saving delegates to ModelWriter.Serialize and reports an
 * empty result as failure. The model also summarises each partial model for parameter access and
 * raises validation events on request from code in the same assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using Vector.OBVETEC.WaveformEditor.Model.Persistency;
using Vector.OBVETEC.WaveformEditor.Model.Curve;
using System.Xml;
using Vector.Reusable.UndoFramework.Core;
using Vector.Reusable.ModelFramework;

namespace Vector.OBVETEC.WaveformEditor.Model
{
  public sealed class WaveformEditorModel : IWaveformEditorModel, IDisposable, IParameterServerAccess
  {
    public static double CurrentFileFormatVersion
    {
      get { return 1.1; }
    }

    public Guid Id { get; private set; }

    /// <summary>
    /// Gets or sets the partial models referenced by this model.
    /// </summary>
    /// <value>
    /// The partial models.
    /// </value>
    public IList<IPartialWaveformEditorModel> PartialWaveformEditorModels { get; private set; }

    /// <summary>
    /// Gets the action manager.
    /// </summary>
    /// <value>
    /// The action manager.
    /// </value>
    public VActionManager ActionManager { get; private set; }

    public WaveformEditorModel()
    {
      PartialWaveformEditorModels = new List<IPartialWaveformEditorModel>();
      ActionManager = new VActionManager();
      // Each instance gets a new Guid, and this class assigns Id only here.
      Id = Guid.NewGuid();
    }

    /// <summary>
    /// The created partial model receives this model as its owner, but this method does not add it
    /// to PartialWaveformEditorModels.
    /// </summary>
    public IPartialWaveformEditorModel CreatePartialModel(EnumCurveType type)
    {
      return new PartialWaveformEditorModel(type, this);
    }

    #region IWaveformEditorModel Members


    /// <summary>
    /// Loads from file.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    public bool LoadFromFile(string filePath)
    {
      // A missing file returns false without throwing, and the catch below also turns read and XML
      // parse exceptions into false.
      if (!File.Exists(filePath))
      {
        return false;
      }

      try
      {
        string content = File.ReadAllText(filePath, Encoding.UTF8);
        return LoadFromString(content);
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Unlike LoadFromFile this method catches nothing, so malformed XML surfaces as an
    /// XmlException to the caller.
    /// </summary>
    public bool LoadFromString(string content)
    {
      XDocument document;
      // With DtdProcessing.Prohibit a document containing a DOCTYPE throws rather than loading, a
      // null XmlResolver resolves no external resources, and whitespace-only text nodes are
      // dropped.
      using (XmlReader reader = XmlReader.Create(new StringReader(content), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true }))
      {
        document = XDocument.Load(reader);
      }
      // DeSerialize works on this instance; on Fail every partial model in the list is removed,
      // including any that were present before the call.
      if (ModelLoadResult.Fail == ModelReader.DeSerialize(this, document))
      {
        PartialWaveformEditorModels.Clear();
        return false;
      }
      else
      {
        // Clearing the undo history after a successful load keeps undo from stepping back across
        // the load.
        ActionManager.Clear();
        return true;
      }
    }

    /// <summary>
    /// Same steps as LoadFromString, but the ModelLoadResult is returned as is, so callers can tell
    /// apart the non-Fail outcomes that LoadFromString reports only as true.
    /// </summary>
    public ModelLoadResult LoadFromStringCheckDifferentVersion(string content)
    {
      XDocument document;
      using (XmlReader reader = XmlReader.Create(new StringReader(content), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true }))
      {
        document = XDocument.Load(reader);
      }
      ModelLoadResult loadResult = ModelReader.DeSerialize(this, document);
      if (loadResult == ModelLoadResult.Fail)
      {
        PartialWaveformEditorModels.Clear();
        return loadResult;
      }
      else
      {
        ActionManager.Clear();
        return loadResult;
      }
    }

    public bool PersistAsString(out string content)
    {
      try
      {
        // A null from Serialize becomes an empty string, and an empty result counts as failure;
        // the catch also assigns content because an out parameter must be set on every path.
        content = ModelWriter.Serialize(this) ?? string.Empty;
        return content.Length != 0;
      }
      catch (Exception)
      {
        content = string.Empty;
        return false;
      }
    }

    #endregion

    #region IDisposable Members
    public void Dispose()
    {
      foreach (IPartialWaveformEditorModel partialModel in PartialWaveformEditorModels)
      {
        partialModel.Dispose();
      }
      // After Dispose the list is null, so a later GetParameterData or a second Dispose throws
      // NullReferenceException; the model must not be used once disposed.
      PartialWaveformEditorModels = null;
    }
    #endregion

    #region IParameterServerAccess Members

    public IEnumerable<WaveformParameterData> GetParameterData()
    {
      List<WaveformParameterData> result = new List<WaveformParameterData>();

      foreach (IPartialWaveformEditorModel partialModel in PartialWaveformEditorModels)
      {
        int duration = 0;
        if (null != partialModel.Segments)
        {
          // Segments with a null Duration are skipped, so durations 100, null and 250 sum to 350;
          // null Segments gives 0, and an int sum that overflows throws OverflowException.
          duration = partialModel.Segments.Where(segment => null != segment.Duration).Sum(segment => segment.Duration.IntegerValue);
        }

        // Name, type, namespace and comment come from the partial model's CurveViewAspect, so a
        // partial model whose CurveViewAspect is null makes this loop throw.
        result.Add(new WaveformParameterData()
          {
            Comment = partialModel.CurveViewAspect.Comment,
            Namespace = partialModel.CurveViewAspect.Namespace,
            WaveformName = partialModel.CurveViewAspect.Name,
            WaveformType = partialModel.CurveViewAspect.Type,
            Id = partialModel.Id,
            Duration = duration
          });
      }

      return result;
    }

    #endregion

    #region Model wide validation
    /// <summary>
    /// Occurs when the whole model is validated. This is relevant for sti file semantic validation on start of waveform playback.
    /// </summary>
    public event EventHandler ModelValidated;

    /// <summary>
    /// Occurs when validation state changed. This is relevant for containing left menu items.
    /// </summary>
    public event EventHandler ValidationStateChanged;

    /// <summary>
    /// Notifies model validated.
    /// </summary>
    internal void NotifyModelValidated()
    {
      EventSupport.FireEvent(this.ModelValidated, this, EventArgs.Empty);
    }

    /// <summary>
    /// Notifies the validation state changed.
    /// </summary>
    internal void NotifyValidationStateChanged()
    {
      EventSupport.FireEvent(this.ValidationStateChanged , this, EventArgs.Empty);
    }

    #endregion

  }
}
