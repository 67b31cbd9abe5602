// Stand-in for System.DateOnly, which .NET Framework 4.8 lacks. It holds only the members that
// the calendar library and its callers use, each one built on the date part of a DateTime.
using System.Globalization;

namespace System;

public readonly struct DateOnly : IComparable<DateOnly>, IEquatable<DateOnly>, IFormattable
{
    private readonly DateTime _date;

    private DateOnly(DateTime date)
    {
        _date = date.Date;
    }

    public static DateOnly FromDateTime(DateTime dateTime) => new(dateTime);

    public static DateOnly ParseExact(string s, string format, IFormatProvider? provider, DateTimeStyles style) =>
        new(DateTime.ParseExact(s, format, provider, style));

    /// <summary>
    /// A format with a time part parses here, and the time is dropped, whereas System.DateOnly
    /// fails on any string that carries a time of day.
    /// </summary>
    public static bool TryParseExact(string? s, string format, IFormatProvider? provider, DateTimeStyles style, out DateOnly result)
    {
        var parsed = DateTime.TryParseExact(s, format, provider, style, out var date);
        result = new DateOnly(date);
        return parsed;
    }

    public DateOnly AddDays(int value) => new(_date.AddDays(value));

    public int CompareTo(DateOnly other) => _date.CompareTo(other._date);

    public bool Equals(DateOnly other) => _date == other._date;

    public override bool Equals(object? obj) => obj is DateOnly other && Equals(other);

    public override int GetHashCode() => _date.GetHashCode();

    /// <summary>Without a format, the short date pattern, as DateOnly does.</summary>
    public override string ToString() => ToString(null, null);

    public string ToString(string? format) => ToString(format, null);

    public string ToString(string? format, IFormatProvider? provider) =>
        _date.ToString(string.IsNullOrEmpty(format) ? "d" : format, provider);

    public static bool operator ==(DateOnly left, DateOnly right) => left._date == right._date;

    public static bool operator !=(DateOnly left, DateOnly right) => left._date != right._date;

    public static bool operator <(DateOnly left, DateOnly right) => left._date < right._date;

    public static bool operator >(DateOnly left, DateOnly right) => left._date > right._date;

    public static bool operator <=(DateOnly left, DateOnly right) => left._date <= right._date;

    public static bool operator >=(DateOnly left, DateOnly right) => left._date >= right._date;
}
