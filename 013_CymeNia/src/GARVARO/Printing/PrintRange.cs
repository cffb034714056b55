/*
 * Describes one range of labels to print and how many times to print it, keeping each count at 1
 * or more. Every setter raises a change event for its own property and another for Subtotal. That
 * second event is needed because Subtotal is not stored but recomputed from the four fields on
 * each read.
 */
using System;
using System.ComponentModel;


namespace PE.Printing;

/// <summary>
/// Class contains information about a range of labels that will or
/// can be printed
/// </summary>
public class PrintRange : INotifyPropertyChanged, ICloneable
{
  public int StartLabel
  {
    get => m_startLabel;
    set
    {
      // Values below 1, including 0 and negatives, are raised to 1.
      m_startLabel = value < 1 ? 1 : value;
      NotifyPropertyChanged("StartLabel");
      // Subtotal depends on this value, so its change is raised as well.
      NotifyPropertyChanged("Subtotal");
    }
  }
  private int m_startLabel = 1;

  public int EndLabel
  {
    get => m_endLabel;
    set
    {
      m_endLabel = value < 1 ? 1 : value;
      NotifyPropertyChanged("EndLabel");
      NotifyPropertyChanged("Subtotal");
    }
  }
  private int m_endLabel = 1;

  public int Copies
  {
    get => m_copies;
    set
    {
      if (value < 1)
        m_copies = 1;
      else
        m_copies = value;

      NotifyPropertyChanged("Copies");
      NotifyPropertyChanged("Subtotal");
    }
  }
  private int m_copies = 1;

  public int LabelCopies
  {
    get => m_labelCopies;
    set
    {
      if (value < 1)
        m_labelCopies = 1;
      else
        m_labelCopies = value;

      NotifyPropertyChanged("Subtotal");
      NotifyPropertyChanged("LabelCopies");
    }
  }
  private int m_labelCopies = 1;

  public int Subtotal
  {
    get
    {
      // Math.Abs lets a reversed range count the same as a forward one. For example, start 5, end
      // 2, Copies 3 and LabelCopies 2 give (3 + 1) × 3 × 2 = 24.
      int subtotal = ((Math.Abs(m_endLabel - m_startLabel)) + 1) * m_copies * m_labelCopies;

      return subtotal;
    }
  }

  #region INotifyPropertyChanged Members

  public event PropertyChangedEventHandler PropertyChanged;

  private void NotifyPropertyChanged(string propName)
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
  }


  #endregion

  #region ICloneable Members

  object ICloneable.Clone()
  {
    return Clone();
  }

  public PrintRange Clone()
  {
    // The fields are copied directly, so the clone raises no change events and starts with no
    // subscribers.
    PrintRange pr = new PrintRange();
    pr.m_startLabel = this.m_startLabel;
    pr.m_endLabel = this.m_endLabel;
    pr.m_copies = this.m_copies;
    pr.m_labelCopies = this.m_labelCopies;
    
    return pr;
  }

  #endregion
}
