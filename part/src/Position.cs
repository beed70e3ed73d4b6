/*
 * Stores a point as a list of doubles, parsed from and written back to space-separated text with
 * culture-independent XML number formatting; static helpers combine two points coordinate by
 * coordinate.
 */
using System.Collections.Generic;
using System.Xml;
using System.Linq;

public class Position
{
  public Position(string myString)
  {
    string[] array = myString.Split(' ');
    foreach (string d in array)
    {
      myPos.Add(XmlConvert.ToDouble(d));
    }
  }

  
  /// <summary>
  /// Initialised before either constructor body runs, so the string constructor appends to this
  /// empty list.
  /// </summary>
  public List<double> myPos = new List<double> { };



  public Position(List<double> myDimensions)
  {
    // Keeps the caller's list itself, so later changes to that list show in this position.
    myPos = myDimensions;
  }

  static public Position difference(Position first, Position second)
  {
    List<double> differences = new List<double>();

    // The length comes from first, so second needs at least as many coordinates; sum below does
    // the same.
    for (int i = 0; i < first.myPos.Count; i++)
    {
      differences.Add(first.myPos.ElementAt(i) - second.myPos.ElementAt(i));
    }

    return new Position(differences);
  }

  static public Position sum(Position first, Position second)
  {
    List<double> sums = new List<double>();
    for (int i = 0; i < first.myPos.Count; i++)
    {
      sums.Add(first.myPos.ElementAt(i) + second.myPos.ElementAt(i));
    }
    return new Position(sums);
  }

  public override string ToString()
  {
    string stringPos = "";

    //el -1 es para que no quede un espacio al final.
    for (int i = 0; i < myPos.Count - 1; i++)
    {
      stringPos += XmlConvert.ToString(myPos.ElementAt(i)) + " ";
    }

    // Needs at least one coordinate, since an empty list would ask for index -1.
    stringPos += XmlConvert.ToString(myPos.ElementAt(myPos.Count - 1));

    return stringPos;
  }
}
