/*
 * Normalizes product names and picks an icon file for each. GetCorrectedProductString looks a name
 * up in LANRINIAProductStrings and returns the entry at the same index in CorrectedProductStrings.
 * That folds "-S" variants into their base name and turns other spellings into the names the icon
 * lookup expects. GetIconFromProductString switches on those corrected names, so a name should be
 * corrected first. A raw name such as "Gutter" has no case of its own and falls to the default
 * windows icon. The index alignment of the two arrays is the one rule both methods depend on.
 */
using System;

namespace MelleNix
{
    public static class ProductDefinitions
    {
        /// <summary>
        /// Input names, matched exactly and case-sensitively. Each position must line up with
        /// CorrectedProductStrings, and both hold 51 entries. Adding, removing or reordering an
        /// entry here without the same change there shifts every mapping after it, or reads past
        /// the end of the shorter array.
        /// </summary>
        static string[] LANRINIAProductStrings = new string[]
        {
            "Air Purification",
"Artificial Grass",
"Backyard Courts",
"Basement Remodeling",
"Bath Liners",
"Bath Liners-S",
"Bathroom Remodeling",
"Bathroom Remodeling-S",
"Cabinet refacing",
"Cabinets",
"CarPort",
"Coating",
"Concrete",
"Countertops",
"Custom Closets",
"Decking",
"Doors",
"Doors-S",
"Electrical",
"Fencing",
"Flooring",
"Garage Doors",
"Generators",
"Gutter",
"Gutter Cleaning",
"Gutter-S",
"Home Automation",
"HVAC",
"Insulation",
"Interior Doors",
"Kitchen Remodeling",
"Other",
"Outdoor Kitchen",
"Outdoor Living",
"Painting",
"Patio Covers/Lattices",
"Plumbing",
"Pools",
"Roofing",
"Siding",
"Siding-S",
"Spas",
"Stucco Siding",
"Sunrooms",
"Walk-in Bath",
"Walk-in Bath-S",
"Water Heater",
"Water Treatment",
"Window Treatments",
"Windows",
"Windows-S"
        };

        /// <summary>
        /// Output names, indexed in parallel with the array above. The duplicates are deliberate:
        /// "Doors" and "Doors-S" (positions 16 and 17) both map to "Doors". Most of these names
        /// have a matching case in GetIconFromProductString.
        /// </summary>
        static string[] CorrectedProductStrings = new string[]
        {
            "Air Purification",
"Artificial Grass",
"Backyard Courts",
"Basement Remodeling",
"Bath Liners",
"Bath Liners",
"Bathroom Remodeling",
"Bathroom Remodeling",
"Cabinet Refacing",
"Cabinets",
"CarPorts",
"Exterior Coating",
"Driveways and Concrete",
"Countertops",
"Custom Closets",
"Decking",
"Doors",
"Doors",
"Electrical",
"Fencing",
"Flooring",
"Garage Doors",
"Generators",
"Gutters",
"Gutter Cleaning",
"Gutters",
"Home Automation",
"HVAC",
"Insulation",
"Interior Doors",
"Kitchen Remodeling",
"Other",
"Outdoor Kitchen",
"Outdoor Living",
"Painting",
"Pergolas",
"Plumbing",
"Pools",
"Roofing",
"Siding",
"Siding",
"Spas",
"Stucco Siding",
"Sunrooms",
"Walk-In Tubs",
"Walk-In Tubs",
"Water Heaters",
"Water Conditioners",
"Window Coverings",
"Windows",
"Windows"
        };

        /// <summary>
        /// Maps a corrected product name to an icon file name by exact, case-sensitive match.
        /// Several names share one icon, for example "Pools" and "Spas", or "Stucco Siding" and
        /// "Exterior Coating". A null or unknown name never throws; it reaches the default branch.
        /// </summary>
        public static string GetIconFromProductString(string product)
        {
            switch (product)
            {
                case "Air Purification":
                    return "producticonairpurification.png";

                case "Artificial Grass":
                    return "producticonartificialgrass.png";

                case "Backyard Courts":
                    return "producticonbackyardcourts.png";

                case "Bathroom Remodeling":
                    return "producticonbathroomremodeling.png";

                case "Bath Liners":
                    return "producticonbaths.png";

                case "Cabinet Refacing":
                    return "producticoncabinets.png";

                case "Cabinets":
                    return "producticoncabinets.png";

                // The raw singular "CarPort" misses this case; correction is what adds the "s".
                case "CarPorts":
                    return "producticoncarport.png";

                case "Countertops":
                    return "producticoncountertops.png";

                case "Custom Closets":
                    return "producticoncustomclosets.png";

                case "Decking":
                    return "producticondecking.png";

                case "Doors":
                    return "producticondoors.png";

                case "Interior Doors":
                    return "producticondoors.png";

                case "Driveways and Concrete":
                    return "producticondrivewaysandconcrete.png";

                case "Electrical":
                    return "producticonelectrical.png";

                case "Exterior Coating":
                    return "producticonexteriorcoating.png";

                case "Fencing":
                    return "producticonfencing.png";

                case "Flooring":
                    return "producticonflooring.png";

                case "Garage Doors":
                    return "producticongaragedoors.png";

                case "Generators":
                    return "producticongenerators.png";

                case "Gutters":
                    return "producticongutters.png";

                case "Gutter Cleaning":
                    return "producticonguttercleaning.png";

                case "Home Automation":
                    return "producticonhomeautomation.png";

                case "HVAC":
                    return "producticonhvac.png";

                case "Insulation":
                    return "producticoninsulation.png";

                // The corrected names are "Kitchen Remodeling" and "Outdoor Kitchen"; "Kitchens" and
                // "Outdoor Kitchens" match names passed in unchanged.
                case "Kitchens":
                case "Kitchen Remodeling":
                    return "producticonkitchens.png";

                case "Other":
                    return "producticonother.png";

                case "Outdoor Kitchens":
                case "Outdoor Kitchen":
                    return "producticonoutdoorliving.png";

                case "Outdoor Living":
                    return "producticonoutdoorliving.png";

                case "Painting":
                    return "producticonpainting.png";

                case "Plumbing":
                    return "producticonplumbing.png";

                case "Pergolas":
                    return "producticonpergolas.png";

                case "Pools":
                    return "producticonpoolsandspas.png";

                case "Spas":
                    return "producticonpoolsandspas.png";

                case "Roofing":
                    return "producticonroofing.png";

                case "Siding":
                    return "producticonsiding.png";

                case "Sunrooms":
                    return "producticonsunrooms.png";

                case "Water Heaters":
                    return "producticonwaterheaters.png";

                case "Water Conditioners":
                    return "producticonwaterpurifiers.png";

                case "Stucco Siding":
                    return "producticonexteriorcoating.png";

                // Neither solar name appears in either array, so these cases are reached only when
                // a caller passes them in directly.
                case "Solar Energy":
                    return "producticonwatersolar.png";

                case "Solar Hot Water":
                    return "producticonwatersolar.png";

                case "Walk-In Tubs":
                    return "producticonwalkintubs.png";

                case "Windows":
                    return "producticonwindows.png";

                case "Window Coverings":
                    return "producticonwindowtreatments.png";

                // Any unlisted name, such as "Basement Remodeling", gets the windows icon.
                default:
                    return "producticonwindows.png";
            }
        }

        /// <summary>
        /// Returns the corrected name for a listed input, or the input itself otherwise. For
        /// example, "Gutter-S" is found at index 25 and returns "Gutters". "Cabinet Refacing" with
        /// a capital R is not in the input list, which has "Cabinet refacing", so it comes back
        /// unchanged.
        /// </summary>
        public static string GetCorrectedProductString(string product)
        {
            // Array.FindIndex returns the first match, compared with ordinal string equality; a
            // null product matches nothing and yields -1.
            int index = Array.FindIndex(LANRINIAProductStrings, element => element == product);

            if(index == -1)
            {
                // This leaves already-corrected names such as "Gutters" unchanged, along with any
                // other unlisted name.
                return product;
            }

            return CorrectedProductStrings[index];
        }
    }
}
