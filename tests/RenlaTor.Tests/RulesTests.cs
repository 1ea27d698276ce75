/*
 * Unit tests that pin, case by case, the expected inputs and outputs of the static ELVOZA helpers
 * and of Psychologue slot parsing. They cover expiry and card-number formatting, card type
 * detection, duration text, date parsing and URL-safe Base64 decoding. Each test calls one helper
 * and checks its result, with no app or screen involved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvvaTix;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RenlaTor.Tests
{
	/// <summary>The formatting and parsing rules the jobs rest on.</summary>
	public class RulesTests
	{
		/// <summary>
		/// A lone digit above 1 is padded to a month with its separator ("3" gives "03/"). A month
		/// over 12 loses its second digit ("13" gives "1"). The separator follows "12" only when
		/// addSep is true. Four digits split as MM/YY ("1225" gives "12/25").
		/// </summary>
		[Theory]
		[InlineData("3", false, "03/")]
		[InlineData("1", false, "1")]
		[InlineData("13", false, "1")]
		[InlineData("12", false, "12")]
		[InlineData("12", true, "12/")]
		[InlineData("1225", false, "12/25")]
		[InlineData("12/2", false, "12/2")]
		[InlineData("", false, "")]
		public void FormatExpirationDate(string input, bool addSep, string expected)
		{
			Assert.Equal(expected, ELVOZA.FormatExpirationDate(input, '/', addSep));
		}

		/// <summary>
		/// Digits are grouped by four with the separator, and a trailing group may be short
		/// ("123456789" gives "1234 5678 9"). Input that is already grouped comes back unchanged.
		/// </summary>
		[Theory]
		[InlineData("12345678", "1234 5678")]
		[InlineData("123456789", "1234 5678 9")]
		[InlineData("1234 5678 9012 3456", "1234 5678 9012 3456")]
		[InlineData("4970101234567890", "4970 1012 3456 7890")]
		public void FormatCreditCardNumber(string input, string expected)
		{
			Assert.Equal(expected, ELVOZA.FormatCreditCardNumber(input, ' '));
		}

		/// <summary>
		/// A leading 4 gives Visa even at 13 digits, 51 gives MasterCard, and 56 gives Unknown. A
		/// number holding spaces is also Unknown, so detection expects bare digits.
		/// </summary>
		[Theory]
		[InlineData("4970101234567890", CBType.Visa)]
		[InlineData("4222222222222", CBType.Visa)]
		[InlineData("5105105105105100", CBType.MasterCard)]
		[InlineData("5605105105105100", CBType.Unknown)]
		[InlineData("4970 1012 3456 7890", CBType.Unknown)]
		public void CBTypeFromNumber(string number, CBType expected)
		{
			Assert.Equal(expected, ELVOZA.CBTypeFromNumber(number));
		}

		[Fact]
		public void CBTypeFromCode()
		{
			// The codes are matched case-sensitively, so "visa" maps to Unknown.
			Assert.Equal(new[] { CBType.CB, CBType.Visa, CBType.MasterCard, CBType.Unknown },
				new[] { "CB", "VISA", "MASTERCARD", "visa" }.Select(ELVOZA.CBTypeFromCode));
		}

		/// <summary>
		/// Seconds are cut down to whole minutes (119 gives "1 minute"), negative values give "0
		/// minute", and the plural starts at 2.
		/// </summary>
		[Theory]
		[InlineData(59, "0 minute")]
		[InlineData(-5, "0 minute")]
		[InlineData(119, "1 minute")]
		[InlineData(120, "2 minutes")]
		public void GetDureeString(int seconds, string expected)
		{
			Assert.Equal(expected, ELVOZA.GetDureeString(seconds));
		}

		/// <summary>
		/// Builds a psychologist with slots on two days, the first of which has two ranges.
		/// </summary>
		private static Psychologue PsyWithSlots()
		{
			return Psychologue.fromJObject(JObject.Parse(@"{""pro_id"": 7, ""tarif"": 2, ""dispo_a_venir"": {
				""2026-06-01"": [{""from"": {""heure"": 9, ""minute"": 0}, ""to"": {""heure"": 17, ""minute"": 30}},
				               {""from"": {""heure"": 20, ""minute"": 15}, ""to"": {""heure"": 21, ""minute"": 0}}],
				""2026-06-03"": [{""from"": {""heure"": 8, ""minute"": 5}, ""to"": {""heure"": 9, ""minute"": 0}}]}}"));
		}

		[Fact]
		public void Slots_are_parsed_grouped_by_day_and_written_as_hours()
		{
			Psychologue psy = PsyWithSlots();
			Assert.True(psy.HasDetails);
			Dictionary<DateTime, List<DisponibiliteDates>> byDay = psy.getDisposByDay();
			// Days come back as date keys in order, one key per day.
			Assert.Equal(new[] { new DateTime(2026, 6, 1), new DateTime(2026, 6, 3) }, byDay.Keys);
			// Hours and minutes are written with two digits (08h05), and a minute of zero is left
			// out ("17h" rather than "17h00").
			Assert.Equal(new[] { "09h - 17h30", "20h15 - 21h" }, ELVOZA.GetDisponibilitesHeures(byDay[new DateTime(2026, 6, 1)], "{0} - {1}"));
			Assert.Equal(new[] { "08h05 - 09h" }, ELVOZA.GetDisponibilitesHeures(byDay[new DateTime(2026, 6, 3)], "{0} - {1}"));
			// Without dispo_a_venir the result is null rather than an empty dictionary.
			Assert.Null(Psychologue.fromJObject(JObject.Parse(@"{""pro_id"": 8, ""tarif"": 2, ""pro_statut"": 0}")).getDisposByDay());
		}

		[Fact]
		public void ParseDateTime_takes_the_offset()
		{
			DateTime date = ELVOZA.ParseDateTime("2026-06-01 09:30:00 +02:00");
			// The +02:00 offset is applied, so 09:30 local becomes 07:30 UTC.
			Assert.Equal(new DateTime(2026, 6, 1, 7, 30, 0, DateTimeKind.Utc), date.ToUniversalTime());
			// A value without an offset, written with a T, is rejected.
			Assert.Throws<FormatException>(() => ELVOZA.ParseDateTime("2026-06-01T09:30:00"));
		}

		[Fact]
		public void Base64UrlDecode_pads_and_maps_the_url_alphabet()
		{
			Assert.Equal("{\"a\":\"?>\"}", Encoding.UTF8.GetString(ELVOZA.Base64UrlDecode("eyJhIjoiPz4ifQ")));
			// "-" and "_" stand for "+" and "/", and the missing padding is added.
			Assert.Equal(new byte[] { 0xfb, 0xff }, ELVOZA.Base64UrlDecode("-_8"));
			// Five characters leave a length of 1 mod 4, which no Base64 padding can fix.
			Assert.ThrowsAny<Exception>(() => ELVOZA.Base64UrlDecode("abcde"));
		}
	}
}
