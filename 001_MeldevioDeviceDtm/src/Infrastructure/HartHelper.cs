/*
 * Turns raw device bytes and unit codes into readable values. GetFloatValue pulls a four-byte
 * single-precision float, stored most significant byte first, out of a byte array. GetUnitString
 * maps an integer unit code to an English unit name. The two methods share no state and can be
 * called in any order.
 */
using System;
using System.Linq;

namespace Meldevio.Device.Dtm.Infrastructure
{
  public static class HartHelper
  {
    /// <summary>
    /// Reads bytes startIndex through startIndex + 3 as a big-endian IEEE 754 float. For example,
    /// with data = {0x00, 0x3F, 0x80, 0x00, 0x00} and startIndex 1, the buffer holds 3F 80 00 00.
    /// On a little-endian machine it is reversed to 00 00 80 3F and read as 1.0f.
    /// </summary>
    public static float GetFloatValue(byte[] data, int startIndex)
    {
      //Check all what needs to be checked...
      if (data == null) throw new ArgumentNullException("data");
      // Both ends of the four-byte window are checked: for a six-byte array, startIndex may be 0,
      // 1 or 2, while 3 fails because 3 + 4 = 7 exceeds the length 6.
      if (startIndex < 0 || (startIndex + 4) > data.Length) throw new ArgumentOutOfRangeException("startIndex");

      //Take the part you need...
      byte[] buffer = new byte[4];
      // Copying into a separate buffer means the reversal below changes only this local array,
      // never the caller's data.
      Array.Copy(data, startIndex, buffer, 0, 4);

      //Make BIG endian 
      if (BitConverter.IsLittleEndian)
        Array.Reverse(buffer);

      //Convert
      return BitConverter.ToSingle(buffer, 0);
    }

    /// <summary>
    /// Returns the unit name for a code, or string.Empty for any code without a case. Unknown codes
    /// such as 0, negative numbers or 240 and above therefore yield an empty name rather than null
    /// or an exception.
    /// </summary>
    public static string GetUnitString(int unitIndex)
    {
      // The cases run without gaps from 1 to 155, then from 160 to 169, then from 235 to 239;
      // every other code falls through to the default.
      switch(unitIndex)
      {
        // Code 7, for instance, returns "bars", and code 12 returns "kilopascals".
        case 1: return "inches of water at 68 degrees F";
        case 2: return "inches of mercury at 0 degrees C";
        case 3: return "feet of water at 68 degrees F";
        case 4: return "millimeters of water at 68 degrees F";
        case 5: return "millimeters of mercury at 0 degrees C";
        case 6: return "pounds per square inch";
        case 7: return "bars";
        case 8: return "millibars";
        case 9: return "grams per square centimeter";
        case 10: return "kilograms per square centimeter";
        case 11: return "pascals";
        case 12: return "kilopascals";
        case 13: return "torr";
        case 14: return "atmospheres";
        case 15: return "cubic feet per minute";
        case 16: return "gallons per minute";
        case 17: return "liters per minute";
        case 18: return "imperial gallons per minute";
        case 19: return "cubic meter per hour";
        case 20: return "feet per second";
        case 21: return "meters per second";
        case 22: return "gallons per second";
        case 23: return "million gallons per day";
        case 24: return "liters per second";
        case 25: return "million liters per day";
        case 26: return "cubic feet per second";
        case 27: return "cubic feet per day";
        case 28: return "cubic meters per second";
        case 29: return "cubic meters per day";
        case 30: return "imperial gallons per hour";
        case 31: return "imperial gallons per day";
        case 32: return "Degrees Celsius";
        case 33: return "Degrees Fahrenheit";
        case 34: return "Degrees Rankine";
        case 35: return "Kelvin";
        case 36: return "millivolts";
        case 37: return "ohms";
        case 38: return "hertz";
        case 39: return "milliamperes";
        case 40: return "gallons";
        case 41: return "liters";
        case 42: return "imperial gallons";
        case 43: return "cubic meters";
        case 44: return "feet";
        case 45: return "meters";
        case 46: return "barrels";
        case 47: return "inches";
        case 48: return "centimeters";
        case 49: return "millimeters";
        case 50: return "minutes";
        case 51: return "seconds";
        case 52: return "hours";
        case 53: return "days";
        case 54: return "centistokes";
        case 55: return "centipoise";
        case 56: return "microsiemens";
        case 57: return "percent";
        case 58: return "volts";
        case 59: return "pH";
        case 60: return "grams";
        case 61: return "kilograms";
        case 62: return "metric tons";
        case 63: return "pounds";
        case 64: return "short tons";
        case 65: return "long tons";
        case 66: return "milli siemens per centimeter";
        case 67: return "micro siemens per centimeter";
        case 68: return "newton";
        case 69: return "newton meter";
        case 70: return "grams per second";
        case 71: return "grams per minute";
        case 72: return "grams per hour";
        case 73: return "kilograms per second";
        case 74: return "kilograms per minute";
        case 75: return "kilograms per hour";
        case 76: return "kilograms per day";
        case 77: return "metric tons per minute";
        case 78: return "metric tons per hour";
        case 79: return "metric tons per day";
        case 80: return "pounds per second";
        case 81: return "pounds per minute";
        case 82: return "pounds per hour";
        case 83: return "pounds per day";
        case 84: return "short tons per minute";
        case 85: return "short tons per hour";
        case 86: return "short tons per day";
        case 87: return "long tons per hour";
        case 88: return "long tons per day";
        case 89: return "deka therm";
        case 90: return "specific gravity units";
        case 91: return "grams per cubic centimeter";
        case 92: return "kilograms per cubic meter";
        case 93: return "pounds per gallon";
        case 94: return "pounds per cubic foot";
        case 95: return "grams per milliliter";
        case 96: return "kilograms per liter";
        case 97: return "grams per liter";
        case 98: return "pounds per cubic inch";
        case 99: return "short tons per cubic yard";
        case 100: return "degrees twaddell";
        case 101: return "degrees brix";
        case 102: return "degrees baume heavy";
        case 103: return "degrees baume light";
        case 104: return "degrees API";
        case 105: return "percent solids per weight";
        case 106: return "percent solids per volume";
        case 107: return "degrees balling";
        case 108: return "proof per volume";
        case 109: return "proof per mass";
        case 110: return "bushels";
        case 111: return "cubic yards";
        case 112: return "cubic feet";
        case 113: return "cubic inches";
        case 114: return "inches per second";
        case 115: return "inches per minute";
        case 116: return "feet per minute";
        case 117: return "degrees per second";
        case 118: return "revolutions per second";
        case 119: return "revolutions per minute";
        case 120: return "meters per hour";
        case 121: return "normal cubic meter per hour";
        case 122: return "normal liter per hour";
        case 123: return "standard cubic feet per minute";
        case 124: return "bbl liq";
        case 125: return "ounce";
        case 126: return "foot pound force";
        case 127: return "kilo watt";
        case 128: return "kilo watt hour";
        case 129: return "horsepower";
        case 130: return "cubic feet per hour";
        case 131: return "cubic meters per minute";
        case 132: return "barrels per second";
        case 133: return "barrels per minute";
        case 134: return "barrels per hour";
        case 135: return "barrels per day";
        case 136: return "gallons per hour";
        case 137: return "imperial gallons per second";
        case 138: return "liters per hour";
        case 139: return "parts per million";
        case 140: return "mega calorie per hour";
        case 141: return "mega joule per hour";
        case 142: return "british thermal unit per hour";
        case 143: return "degrees";
        case 144: return "radian";
        // Three codes name inches of water, differing only in reference temperature: 1 (68 degrees
        // F), 145 (60 degrees F) and 238 (4 degrees C).
        case 145: return "inches of water at 60 degrees F";
        case 146: return "micrograms per liter";
        case 147: return "micrograms per cubic meter";
        case 148: return "percent consistency";
        case 149: return "volume percent";
        case 150: return "percent steam quality";
        case 151: return "feet in sixteenths1";
        case 152: return "cubic feet per pound";
        case 153: return "picofarads";
        case 154: return "mililiters per liter";
        case 155: return "microliters per liter";
        // Codes 156 to 159 have no case and return an empty string.
        case 160: return "percent plato";
        case 161: return "percent lower explosion level";
        case 162: return "mega calorie";
        case 163: return "kohms";
        case 164: return "mega joule";
        case 165: return "british thermal unit";
        case 166: return "normal cubic meter";
        case 167: return "normal liter";
        case 168: return "standard cubic feet";
        case 169: return "parts per billion";
        // Codes 170 to 234 have no case and return an empty string; this last block starts at 235.
        case 235: return "gallons per day";
        case 236: return "hectoliters";
        case 237: return "megapascals";
        case 238: return "inches of water at 4 degrees C";
        case 239: return "millimeters of water at 4 degrees C";

        // The default also covers valid ints that fall in the gaps above, so an empty result does
        // not tell an out-of-range code from a gap code.
        default:
          return string.Empty;
      }
    }
  }
}
