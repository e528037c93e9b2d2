/*
 * Holds the settings of one curve: type, name, namespace, unit, comment, sampling rate, value
 * range and the named states of a state curve. Each public setter ignores an unchanged value. A
 * changed value is recorded as a VChangePropertyAction or ChangeStatesAction with the parent's
 * action manager, or applied directly through a private Set method that raises PropertyChanged
 * when there is no parent or manager, or when an action is already executing. Name and namespace
 * changes also tell the enclosing WaveformEditorModel that the validation state changed.
 * CopyValuesFrom copies through these setters, while UpdateValuesFrom writes the fields directly
 * and records nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Vector.OBVETEC.WaveformEditor.Model.Common;
using Vector.Reusable.UndoFramework.Core;
using Vector.Reusable.UndoFramework.Extensions;
// BEGIN MANUAL CODE SECTION 0 [USING DIRECTIVES SECTION]
// END MANUAL CODE SECTION 0 [USING DIRECTIVES SECTION]

namespace Vector.OBVETEC.WaveformEditor.Model.Curve
{
    public class CurveViewAspect : NotifyPropertyChanged, ICurveViewAspect
    {
        /// <summary>
        /// Backing list of state name/value pairs. States exposes it as a read-only snapshot, and
        /// StatesInternal exposes it directly within the assembly.
        /// </summary>
        private BindingList<CurveStateValue> mStates;
        private EnumCurveType mType;
        private string mName;
        private string mUnit;
        private string mNamespace;
        /// <summary>
        /// mMinimum and mMaximum are reported by Minimum and Maximum only for ContinuousAnalog and
        /// DiscreteInteger curves; other types derive their range.
        /// </summary>
        private double mMinimum;
        private double mMaximum;
        private uint mSamplingRate;
        private string mComment;

        /// <summary>
        /// Strings start empty and there are no states; minimum, maximum and sampling rate stay 0.
        /// </summary>
        public CurveViewAspect(EnumCurveType type, IPartialWaveformEditorModel parent)
        {
            mType = type;
            mStates = new BindingList<CurveStateValue>();
            mName = string.Empty;
            mNamespace = string.Empty;
            mUnit = string.Empty;
            mComment = string.Empty;
            Parent = parent;
        }

        /// <summary>
        /// Parent is null throughout the copy, so every value is applied directly and nothing is
        /// recorded. mType is set first, so the Type setter sees no change and SetYValueMinMax uses
        /// the source type. mStates is created by the States setter only when other.States is not
        /// null.
        /// </summary>
        public CurveViewAspect(ICurveViewAspect otherViewAspect)
        {
            mType = otherViewAspect.Type;
            CopyValuesFrom(otherViewAspect, null);
        }
        /// <summary>
        /// Gives assembly code the live list, whereas States returns a new list on each call.
        /// </summary>
        internal BindingList<CurveStateValue> StatesInternal 
        { 
            get
            {
                return mStates;
            }
        }
        public EnumCurveType Type 
        { 
            get
            {
                return mType;
            }
            set
            {
                if (value == mType)
                {
                    return;
                }

                // Recording is skipped while an action is already executing; the value is then
                // applied directly instead of being recorded as a further action. The other
                // setters follow the same pattern.
                if (Parent != null && Parent.ActionManager != null && !Parent.ActionManager.ActionIsExecuting)
                {
                    Parent.ActionManager.RecordAction(new VChangePropertyAction<EnumCurveType>(mType, value, SetType));
                }
                else
                {
                    SetType(value);
                }
            }
        }
        /// <summary>
        /// Changing the type leaves the stored range and the states untouched; Minimum and Maximum
        /// only start reading them differently.
        /// </summary>
        private void SetType(EnumCurveType value)
        {
            mType = value;
            OnPropertyChanged("Type");
        }
        public string Name 
        { 
            get
            {
                return mName;
            }
            set
            {
                if (value == mName)
                {
                    return;
                }
                if (Parent != null && Parent.ActionManager != null && !Parent.ActionManager.ActionIsExecuting)
                {
                    Parent.ActionManager.RecordAction(new VChangePropertyAction<string>(mName, value, SetName));
                }
                else
                {
                    SetName(value);
                }
            }
        }
        private void SetName(string value)
        {
            mName = value;
            OnPropertyChanged("Name");
            // TriggerValidationStateChanged reads Parent.Parent, so this return keeps it from
            // being reached with a null Parent.
            if (Parent == null) return;

            TriggerValidationStateChanged();
        }
        public string Unit 
        { 
            get
            {
                return mUnit;
            }
            set
            {
                if (value == mUnit)
                {
                    return;
                }
                if (Parent != null && Parent.ActionManager != null && !Parent.ActionManager.ActionIsExecuting)
                {
                    Parent.ActionManager.RecordAction(new VChangePropertyAction<string>(mUnit, value, SetUnit));
                }
                else
                {
                    SetUnit(value);
                }
            }
        }
        private void SetUnit(string value)
        {
            mUnit = value;
            OnPropertyChanged("Unit");
        }
        public string Namespace 
        { 
            get
            {
                return mNamespace;
            }
            set
            {
                if (value == mNamespace)
                {
                    return;
                }
                if (Parent != null && Parent.ActionManager != null && !Parent.ActionManager.ActionIsExecuting)
                {
                    Parent.ActionManager.RecordAction(new VChangePropertyAction<string>(mNamespace, value, SetNamespace));
                }
                else
                {
                    SetNamespace(value);
                }
            }
        }
        private void SetNamespace(string value)
        {
            mNamespace = value;
            OnPropertyChanged("Namespace");
            if (Parent == null) return;

            TriggerValidationStateChanged();
        }
        public double Minimum 
        { 
            get
            {
                // The result depends on the type: the stored value for analog and integer curves,
                // 0 for Boolean, the smallest state value for States (0 if there are none), and
                // double.MinValue for any other type. For example, states with values 3, 1 and 2
                // give 1.
                switch (mType)
                {
                    case EnumCurveType.ContinuousAnalog:
                    case EnumCurveType.DiscreteInteger:
                        return mMinimum;
                    case EnumCurveType.Boolean:
                        return 0;
                    case EnumCurveType.States:
                        return mStates.Count != 0 ? mStates.OrderBy(state => state.Value).First().Value : 0;
                    default:
                        return double.MinValue;
                }
                
            }
            // Stores the value without recording or notification, even for types whose getter
            // ignores it; SetYValueMinMax is the recorded path.
            set
            {
                mMinimum = value;
            }
        }
        public double Maximum 
        { 
            get
            {
                switch (mType)
                {
                    case EnumCurveType.ContinuousAnalog:
                    case EnumCurveType.DiscreteInteger:
                        return mMaximum;
                    case EnumCurveType.Boolean:
                        return 1;
                    case EnumCurveType.States:
                        // For States, values 3, 1 and 2 give 3; no states give 0.
                        return mStates.Count != 0 ? mStates.Max(state => state.Value) : 0;
                    default:
                        return double.MaxValue;
                }
            }
            set
            {
                mMaximum = value;
            }
        }
        public uint SamplingRate 
        { 
            get
            {
                return mSamplingRate;
            }
            set
            {
                if( value == mSamplingRate)
                {
                    return;
                }
                if (Parent != null && Parent.ActionManager != null && !Parent.ActionManager.ActionIsExecuting)
                {
                    // record undo action
                    Parent.ActionManager.RecordAction(new VChangePropertyAction<uint>(SamplingRate, value, SetSamplingRate));
                }
                else
                {
                    SetSamplingRate(value);
                }
            }
        }
        private void SetSamplingRate(uint value)
        {
            mSamplingRate = value;
            OnPropertyChanged("SamplingRate");
        }
        public System.Collections.ObjectModel.ReadOnlyCollection<CurveStateValue> States 
        { 
            get
            {
                // A new list is built on each read, so callers cannot add to or remove from
                // mStates through the result.
                IList<CurveStateValue> lStates = new List<CurveStateValue>();
                mStates.ToList().ForEach(lStates.Add);

                return new System.Collections.ObjectModel.ReadOnlyCollection<CurveStateValue>(lStates);
            }
            set
            {
                // mStates is null when this object came from the copy constructor and the source's
                // States was null.
                if( mStates == null )
                {
                    mStates = new BindingList<CurveStateValue>();
                }

                // A different count alone counts as a change. With equal counts, pairs are
                // compared position by position: names exactly and values within 5E-15. For
                // example, values 0 and 1 against 0 and 1.0000001 is a change.
                bool wasModified = (mStates.Count != value.Count);

                if( mStates.Count == value.Count )
                {
                    for( int i = 0; i < mStates.Count; ++i )
                    {
                        if( mStates[i].Name != value[i].Name 
                            || Math.Abs( mStates[i].Value - value[i].Value ) > 5E-15)
                        {
                            wasModified = true;
                            break;
                        }
                    }
                }

                if (!wasModified)  // no change nothing to do
                {
                    return;
                }
                if (Parent != null && Parent.ActionManager != null && !Parent.ActionManager.ActionIsExecuting)
                {
                    // record undo action
                    Parent.ActionManager.RecordAction(new ChangeStatesAction(mStates, mStates, value, OnStatesChanged));
                }
                else
                {
                    // The existing mStates is passed to ChangeStatesAction.CopyValues as its
                    // target; no new list is assigned.
                    ChangeStatesAction.CopyValues(value, mStates);
                    OnStatesChanged();
                }
            }
        }
        private void OnStatesChanged()
        {
            OnPropertyChanged("States");
        }
        public string Comment 
        { 
            get
            {
                return mComment;
            }
            set
            {
                // Null is stored as empty. Trailing empty lines are then dropped before comparing:
                // "a" NL NL splits into "a", "" and "", lastIndex stops at 0, and the result is
                // "a". A value made only of newlines becomes empty. Lines holding only spaces
                // count as non-empty, and only Environment.NewLine is recognised as a separator.
                if(value == null)
                {
                    value = string.Empty;
                }

                // remove empty lines at the end
                string[] lines = value.Split(new string[]{Environment.NewLine}, StringSplitOptions.None);
                string modified = string.Empty;
                int lastIndex = lines.Length -1;
                for (; lastIndex >= 0; lastIndex--)
                {
                    if (!string.IsNullOrEmpty(lines[lastIndex]))
                    {
                        break;
                    }
                }

                for (int i = 0; i <= lastIndex; i++)
                {
                    if (i > 0)
                    {
                        modified += Environment.NewLine;
                    }
                    modified += lines[i];
                }

                // The trimmed text is compared, so adding only trailing empty lines records
                // nothing.
                if(modified == mComment)
                {
                    return;
                }
                if (Parent != null && Parent.ActionManager != null && !Parent.ActionManager.ActionIsExecuting)
                {
                    Parent.ActionManager.RecordAction(new VChangePropertyAction<string>(mComment, modified, SetComment));
                }
                else
                {
                    SetComment(modified);
                }
            }
        }
        private void SetComment(string value)
        {
            mComment = value;
            OnPropertyChanged("Comment");
        }
        public IPartialWaveformEditorModel Parent { get; set; }

        public string FullyQualifiedName
        {
            get
            {
                if (!string.IsNullOrEmpty(mNamespace))
                {
                    // Namespace "A" and name "B" give "A::B"; with an empty namespace the bare
                    // name is returned.
                    return string.Format(CultureInfo.InvariantCulture,"{0}{1}{2}", mNamespace, "::", mName);
                }

                return mName;
            }
        }


        /// <summary>
        /// Name, Unit, Namespace, SamplingRate and Comment go through the setters while Parent
        /// still holds its earlier value, so that earlier parent's action manager decides whether
        /// they are recorded.
        /// </summary>
        public void CopyValuesFrom(ICurveViewAspect other, IPartialWaveformEditorModel copiedModel)
        {
            Name = other.Name;
            Unit = other.Unit;
            Namespace = other.Namespace;
            SamplingRate = other.SamplingRate;
            Comment = other.Comment;
            // Parent is set before Type, range and States, so those changes use the new model's
            // action manager.
            Parent = copiedModel;
            // LAST ACTION
            Type = other.Type;      // must be last action  since when changing from States to Non-States certain Properties can not be accessed                    
            // The range follows the type, which decides whether the stored range applies.
            SetYValueMinMax(other.Minimum, other.Maximum);

            // A null state collection leaves the current states as they are. Otherwise, new
            // CurveStateValue objects are built so that this aspect holds no state items of the
            // source.
            if (other.States == null)
            {
                return;
            }
            else
            {
                BindingList<CurveStateValue> newStates = new BindingList<CurveStateValue>();
                foreach (var state in other.States)
                {
                    newStates.Add(new CurveStateValue() { Name = state.Name, Value = state.Value });
                }
                // Goes through the States setter, so it is recorded with the new parent's action
                // manager or applied directly.
                States = new System.Collections.ObjectModel.ReadOnlyCollection<CurveStateValue>(newStates.ToList());
            }
            
        }
        /// <summary>
        /// Writes the fields directly, bypassing the setters, so nothing is recorded and no
        /// per-property events are raised along the way. mMinimum and mMaximum take the source's
        /// reported range, so a Boolean source yields 0 and 1. The validation notification is sent
        /// even when notify is false.
        /// </summary>
        public void UpdateValuesFrom(ICurveViewAspect other, bool notify)
        {
            // Compared before mType is overwritten, so the Type notification fires only for a real
            // change.
            bool typeHasChanged = mType!= other.Type;
            // no undo, called from undo actions
            mName = other.Name;
            mUnit = other.Unit;
            mNamespace = other.Namespace;
            mMinimum = other.Minimum;
            mMaximum = other.Maximum;
            mSamplingRate = other.SamplingRate;
            mComment = other.Comment;
            Parent = other.Parent;
            mType = other.Type;   
            TriggerValidationStateChanged();

            if (other.States != null)
            {
                BindingList<CurveStateValue> newStates = new BindingList<CurveStateValue>();
                foreach (var state in other.States)
                {
                    newStates.Add(new CurveStateValue() { Name = state.Name, Value = state.Value });
                }
                // Unlike the States setter, this replaces mStates with a new list.
                mStates = new BindingList<CurveStateValue>(newStates.ToList());
            }

            if (!notify)
            {
                return;
            }
            // This combined notification is raised no matter which values changed.
            OnPropertyChanged("CurveViewAspect");

            if (mType == EnumCurveType.States)
            {
                OnPropertyChanged("States");
            }

            if (typeHasChanged)
            {
                OnPropertyChanged("Type");
            }

        }

        /// <summary>
        /// Has no effect for Boolean and States curves, whose range is derived. When both bounds
        /// differ by more than 5E-15, both are recorded inside one transaction. When only one
        /// differs, only that one is recorded or set.
        /// </summary>
        public void SetYValueMinMax(double yValueMin, double yValueMax)
        {
            if(Type == EnumCurveType.Boolean || Type == EnumCurveType.States)
            {
                return;
            }

            if( Math.Abs(yValueMin - mMinimum) > 5E-15 && Math.Abs(yValueMax - mMaximum) > 5E-15 )
            {
                if (Parent != null && Parent.ActionManager != null && !Parent.ActionManager.ActionIsExecuting)
                {
                    // A transaction is opened only when none is recording already, so the two
                    // actions join an outer transaction if there is one. This one is closed by
                    // Dispose.
                    VTransaction transaction = null;
                    if (!Parent.ActionManager.IsTransactionRecording)
                    {
                        transaction = VTransaction.Create(Parent.ActionManager);
                    }
                    Parent.ActionManager.RecordAction(new VChangePropertyAction<double>(mMinimum, yValueMin, SetMinimum));
                    Parent.ActionManager.RecordAction(new VChangePropertyAction<double>(mMaximum, yValueMax, SetMaximum));
                    if (transaction != null)
                    {
                        transaction.Dispose();
                    }
                }
                else
                {
                    SetMinimum(yValueMin);
                    SetMaximum(yValueMax);
                }

            }
            else if ( Math.Abs(yValueMin - mMinimum) > 5E-15 )
            {
                if (Parent != null && Parent.ActionManager != null && !Parent.ActionManager.ActionIsExecuting)
                {
                    Parent.ActionManager.RecordAction(new VChangePropertyAction<double>(mMinimum, yValueMin, SetMinimum));
                }
                else
                {
                    SetMinimum(yValueMin);
                }
            }
            else if ( Math.Abs(yValueMax - mMaximum) > 5E-15 )
            {
                if (Parent != null && Parent.ActionManager != null && !Parent.ActionManager.ActionIsExecuting)
                {
                    Parent.ActionManager.RecordAction(new VChangePropertyAction<double>(mMaximum, yValueMax, SetMaximum));
                }
                else
                {
                    SetMaximum(yValueMax);
                }
            }
        }

        private void SetMinimum(double value)
        {
            mMinimum = value;
            OnPropertyChanged("Minimum");
        }

        private void SetMaximum(double value)
        {
            mMaximum = value;
            OnPropertyChanged("Maximum");
        }

        /// <summary>
        /// Reaches the WaveformEditorModel through Parent.Parent, so Parent must not be null. If
        /// the grandparent is not a WaveformEditorModel, nothing is notified.
        /// </summary>
        private void TriggerValidationStateChanged()
        {
            WaveformEditorModel wem = Parent.Parent as WaveformEditorModel;
            if (wem == null)
            {
                return;
            }
            wem.NotifyValidationStateChanged();
        }

        // BEGIN MANUAL CODE SECTION 1 [MEMBER SECTION]
        public static bool operator ==(CurveViewAspect a, ICurveViewAspect b)
        {
            // Reference equality comes first, which also makes two nulls equal. A null left side
            // with a non-null right side is unequal; all other cases compare values through
            // Equals.
            if(ReferenceEquals(a,b))
            {
                return true;
            }

            if(ReferenceEquals(a, null))
            {
                return false;
            }

            return a.Equals(b);
        }
        public static bool operator !=(CurveViewAspect a, ICurveViewAspect b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Compares type and, ordinally, fully qualified name, unit and comment; sampling rate is
        /// not compared. The range counts only for analog and integer curves, within 5E-15. States
        /// count only for state curves, position by position through IsEqual.
        /// </summary>
        public override bool Equals(object obj)
        {
            ICurveViewAspect other = obj as ICurveViewAspect;

            if (other == null)
            {
                return false;
            }
            if (other.Type != Type)
            {
                return false;
            }
            if (!string.Equals(other.FullyQualifiedName, FullyQualifiedName, StringComparison.Ordinal))
            {
                return false;
            }

            if (!string.Equals(other.Unit, Unit, StringComparison.Ordinal))
            {
                return false;
            }
      
            if (!string.Equals(other.Comment, Comment, StringComparison.Ordinal))
            {
                return false;
            }

            switch (Type)
            {
                case EnumCurveType.Boolean:
                    return true;
                case EnumCurveType.ContinuousAnalog:
                case EnumCurveType.DiscreteInteger:
                    return Math.Abs(other.Maximum - Maximum) < 5E-15
                        && Math.Abs(other.Minimum - Minimum) < 5E-15;
                case EnumCurveType.States:
                    // if no states all values are the default, default equals
                    if (States == null && other.States == null)
                    {
                        return true;
                    }
                    if( States == null || other.States == null)
                    {
                        return false;
                    }
                    if( States.Count != other.States.Count )
                    {
                        return false;
                    }
                    // True when no position holds a pair that differs; a mismatch breaks out to
                    // the final false.
                    if(!States.Where((t, i) => !t.IsEqual(other.States[i])).Any())
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Uses Minimum and Maximum as the getters report them, truncated to int, so the derived
        /// range of Boolean and States curves enters the hash.
        /// </summary>
        public override int GetHashCode()
        {
            Debug.Assert(Comment != null);
            return FullyQualifiedName.GetHashCode() ^ 
                   (int)Minimum + (int)Maximum * 13 ^ 17 * (int)Type ^ Unit.GetHashCode() ^ Comment.GetHashCode();
        }

        /// <summary>
        /// Return a string for use in the combobox.
        /// </summary>
        public override string ToString()
        {
            // Shows the name, followed by the comment in brackets. A multi-line comment is cut at
            // its first newline and marked with "  ...". For example, name "Speed" with comment
            // "km/h" NL "raw" gives "Speed [km/h  ...]".
            string txt = Name;
            if (!string.IsNullOrEmpty(Comment))
            {
                string commentOneliner = Comment;
                if (commentOneliner.Contains(Environment.NewLine))
                {
                    commentOneliner = commentOneliner.Substring(0,
                        commentOneliner.IndexOf(Environment.NewLine, StringComparison.Ordinal)) + "  ...";
                }
                txt = txt + " [" + commentOneliner + "]";
            }

            return txt;

        }
        // END MANUAL CODE SECTION 1 [MEMBER SECTION]
    }
}
