/*
 * Provides helpers for flag-style enums and a parse that does not throw. The generic methods box
 * each value and unbox it as int, then do bit math on it, so they expect an int-backed enum.
 * GetFlagValues checks every declared member against a mask through HasFlag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class EnumUtility 
{
    public static bool TryParse<TEnum>(string value, out TEnum result) where TEnum : struct, IComparable, IFormattable, IConvertible
    {
        try
        {
            // Any exception, including one from a null or unknown name, is caught and reported as
            // false with a default result.
            result = (TEnum) Enum.Parse(typeof(TEnum), value);
            return true;
        }
        catch
        {
            result = default;
            return false;
        }
    }

    public static List<TEnum> GetFlagValues<TEnum>(TEnum flags) where TEnum : struct, IComparable, IFormattable, IConvertible
    {
        List<TEnum> value = new List<TEnum>();
        foreach (var enumValue in Enum.GetValues(typeof(TEnum)))
        {
            // The default mode counts any shared bit, so a zero member never matches and a
            // combined member of 3 matches a mask of 1.
            if (HasFlag((TEnum) enumValue, flags))
            {
                value.Add((TEnum) enumValue);
            }
        }
       
        return value;
    } 

    public enum EnumType {Default, Unity}
    
    public static bool HasFlag<TEnum>(TEnum checkValue, TEnum againstValues, EnumType enumType = EnumType.Default) where TEnum : struct, IComparable, IFormattable, IConvertible
    {
        return HasFlag((int) (object)checkValue, (int) (object)againstValues, enumType);
    }
    
    public static bool HasFlag(int checkValue, int againstValues, EnumType enumType = EnumType.Default)
    {
        if (enumType == EnumType.Unity)
        {
            // Unity mode needs every bit of checkValue in the mask: 3 against 1 gives 1, which is
            // not 3, so false.
            return (againstValues & checkValue) == checkValue;
        }
        
        return (againstValues & checkValue) != 0;
    }
    
    public static TEnum SetFlag<TEnum>(TEnum value, TEnum flags) where TEnum : struct, IComparable, IFormattable, IConvertible
    {
        return (TEnum)(object)SetFlag((int) (object) value, (int) (object) flags);
    }
    
    public static int SetFlag(int value, int flags)
    {
        return flags | value;
    }

    public static TEnum UnsetFlag<TEnum>(TEnum value, TEnum flags) where TEnum : struct, IComparable, IFormattable, IConvertible
    {
        return (TEnum) (object) UnsetFlag((int)(object) value, (int) (object)flags);
    }
    
    public static int UnsetFlag(int value, int flags)
    {
        // Removes the bits of value from flags, for example value 2 and flags 7 give 5.
        return flags & ~value;
    }

    public static int GetMaxSetFlagValue<TEnum>(TEnum flags) where TEnum : struct, IComparable, IFormattable, IConvertible
    {
        int valueInt = (int) Convert.ChangeType(flags, typeof(int));
        // Keeps members wholly inside the mask, and a zero member always passes.
        var setFlags = Enum.GetValues(flags.GetType()).Cast<int>().Where(f => (f & valueInt) == f);
        if (!setFlags.Any())
        {
            return 0;
        }
        
        return setFlags.Max();
    }

    public static TEnum GetFlagIndex<TEnum>(TEnum value) where TEnum : struct, IComparable, IFormattable, IConvertible
    {
        // The bit position is cast back to TEnum, so the result is a number and need not be a
        // declared member.
        return (TEnum) (object) GetFlagIndex((int) (object) value);
    }

    public static int GetFlagIndex(int value)
    {
        int index = -1;
        // The loop shifts until nothing is left, which gives the highest set bit: 8 takes four
        // shifts and returns 3. Zero or a negative value returns -1.
        while (value > 0)
        {
            value >>= 1;
            index++;
        }        

        return index;
    }
}
