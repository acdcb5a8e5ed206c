using System;
using System.Globalization;

namespace ThermoFisher.CommonCore.PlotCore
{
  /// <summary>
  /// Writes a value in shortened E notation with the exponent's "+" and leading zeros stripped.
  /// </summary>
  public class BaseFormat
  {
    #region Fields
    private const int MaxCharaterCount = 20; // - / . + E 00 <NULLTERM> digit sign decimalpoint e+xx

    private char[] _baseArray = new char[MaxCharaterCount];

    #endregion

    #region Public Formats

    /// <summary>
    /// Returns the base value as a char array.
    /// </summary>
    /// <returns></returns>
    public char[] Value()
    {
      return _baseArray;
    }

    /// <summary>
    /// Returns the base value as a formatted string.
    /// </summary>
    /// <returns></returns>
    public string ValueAsString()
    {
      return new String(_baseArray);
    }

    /// <summary>
    /// Gets or sets the zeros in last format.
    /// </summary>
    /// <value>
    /// The zeros in last format.
    /// </value>
    public int TrailingZeros { get; set; }
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseFormat" /> class.
    /// This will format the base value into a short form.
    /// </summary>
    /// <param name="baseValue">The base value.</param>
    /// <param name="digits">The digits.</param>
    public BaseFormat(double baseValue, int digits)
    {
      Format(baseValue, digits);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseFormat" /> class.
    /// Formats to a shortform with 2 digits.
    /// </summary>
    /// <param name="baseValue">The base value.</param>
    public BaseFormat(double baseValue)
    {
      Format(baseValue, 2);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Example: 1500 with 2 digits formats as "1.50E+003", which becomes "1.50E3" with
    /// TrailingZeros 1. For 0.012 the result is "1.20E-2". Zero gives "0", and TrailingZeros stays
    /// 100 so it never limits the shared-zero minimum.
    /// </summary>
    private void Format(double baseValue, int digits)
    {
      TrailingZeros = 100;
      String format = "E" + digits.ToString();
      Int32 index = 0;
      char[] shortSet = new char[MaxCharaterCount];
      if (baseValue == 0)
      {
        shortSet[index++] = '0';
      }
      else
      {
        int baseIndex = 0;
        char[] charSet = baseValue.ToString(format, new NumberFormatInfo()).ToCharArray();
        Int32 len = charSet.Length;
        while (baseIndex < len)
        {
          if (charSet[baseIndex] == 'E')
          {
            break;
          }
          shortSet[index++] = charSet[baseIndex++];
        }

        if (baseIndex < len)
        {
          int back = baseIndex - 1;
          for (; back >= 0 && charSet[back] == '0'; back--)
          {
          }
          // Counts zeros at the end of the mantissa before 'E', which the caller uses to shorten
          // digits across labels.
          TrailingZeros = (baseIndex - back) - 1;


          // assuming E here
          shortSet[index++] = charSet[baseIndex++];
          // perhaps +
          if (baseIndex < len)
          {
            char ch = charSet[baseIndex];
            switch (ch)
            {
              case '+':
                baseIndex++;
                break;
              case '-':
                shortSet[index++] = ch;
                baseIndex++;
                break;
            }
          }

          // assuming a leading zero - right out here
          if (baseIndex < len && charSet[baseIndex] == '0')
          {
            baseIndex++;
          }
          if (baseIndex < len && charSet[baseIndex] == '0')
          {
            baseIndex++;
          }
          // A third leading zero means the exponent is 0, so the 'E' is dropped as well, leaving
          // only the mantissa.
          if (baseIndex < len && charSet[baseIndex] == '0')
          {
            baseIndex++;
            index--;
          }
          while (baseIndex < len)
          {
            shortSet[index++] = charSet[baseIndex++];
          }
        }
      }
      _baseArray = new char[index];
      for (int fi = 0; fi < index; fi++)
      {
        _baseArray[fi] = shortSet[fi];
      }
    }
    #endregion
  }
}
