/*
 * Maps a club number string to a "City, ST" label. It uses three arrays that share positions, so
 * one index picks a number, its city and its state. A number that isn't listed yields an empty
 * string.
 */
using System;

namespace MelleNix
{
    public static class ClubData
    {
        /// <summary>
        /// The three arrays hold 28 entries each and must stay in the same order, so adding a club
        /// means inserting at the same position in all three.
        /// </summary>
        static string[] ClubNumbers = new string[]
        {
            "1812", "2966", "1655", "4417", "5115", "2004", "2827",
            "2889", "1776", "3324", "1277", "2958", "1819", "5373",
            "1861", "2642", "2882", "3624", "3209", "1577", "2198",
            "5089", "3513", "1864", "703", "3510", "961", "2706"
        };

        static string[] ClubCities = new string[]
        {
            "Wooster", "Wadsworth", "Crawfordsville", "Camby", "Davenport (W)", "Dubuque", "Coralville",
            "Clinton", "Watertown", "Sheboygan (N)", "Black River Falls", "Appleton (E)", "Menomonie", "Chippewa Falls",
            "Oak Park Heights", "Apple Valley", "Maple Grove", "Monticello", "Elk River", "Buffalo", "Bloomington",
            "Inver Grove Heights", "Shakopee", "Brooklyn Park", "Tomball", "Pearland (E)", "La Place", "Harvey"
        };

        static string[] ClubStates = new string[]
        {
            "OH", "OH", "IN", "IN", "IA", "IA", "IA", "IA", "WI", "WI",
            "WI", "WI", "WI", "WI", "MN", "MN", "MN", "MN", "MN", "MN", "MN",
            "MN", "MN", "MN", "TX", "TX", "LA", "LA"
        };

        public static string GetLocationForClubNumber(String clubNumber)
        {
            // The match is an exact string comparison. "0703" does not match "703", and a null
            // argument finds nothing.
            int index = Array.FindIndex(ClubNumbers, element => element == clubNumber);
            if (index == -1) return "";
            // For example, "1812" is at index 0, which gives "Wooster, OH".
            return ClubCities[index] + ", " + ClubStates[index];

        }
    }
}
