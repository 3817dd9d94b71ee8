/*
 * Defines the data model for an exercise and its molecule scene, serialized with Json.NET. Atombau
 * holds an exercise's bodies, candidates, 3D objects and step transformations. ExerciseImpl wraps
 * that data with exercise metadata and records, in a shared set, every field assigned since the
 * last clearModifiedFields call. Per-locale text is kept in dictionaries; one locale's values are
 * copied into the plain Name, Description, Information and Funfacts properties. Unity Vector3 and
 * Color values are stored in private ExVec3 and ExColor fields marked JsonProperty, while the
 * Unity-typed properties are JsonIgnore'd, so JSON carries only the wrapper form.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Data
{
    public class Atombau
    {
    	public List<WASBody> bodies { get; set; }
		public WASCandidates cands { get; set; }
		public List<Object3D> objects3d { get; set; }
		public List<ReactionStepContainer> stepTransformations { get; set; }
		public int stateIndex { get; set; } // the stepTransformations index after the user action

        /// <summary>
        /// Creates the three lists empty so callers can add to them at once; cands is not created
        /// here and stays null until assigned.
        /// </summary>
        public Atombau()
        {
            bodies = new List<WASBody>();
            objects3d = new List<Object3D>();
            stepTransformations = new List<ReactionStepContainer>();
        }
    }

	public class BodyAtom
	{
        public enum BodyAtomType
        {
            /// <summary>
            /// Members start at 1, so default(BodyAtomType), which is 0, matches neither named
            /// value.
            /// </summary>
            AT_FILLED = 1,
            AT_SLOT = 2
        }

        public string label { get; set; }
        /// <summary>
        /// Private but serialized through JsonProperty; this is the only form in which the position
        /// reaches JSON, because pos is ignored.
        /// </summary>
        [JsonProperty] private ExVec3 posVec3;
        public BodyAtom.BodyAtomType atype { get; set; }
        public string chem { get; set; } 
		public UInt32 id { get; set; }
		public Int32 charge { get; set; }
        /// <summary>
        /// Converts on each read and builds a new ExVec3 on each write. Vector3 is a struct, so
        /// changing a read copy does not move the atom; assign a whole Vector3 instead.
        /// </summary>
        [JsonIgnore]
        public Vector3 pos { get { return posVec3.toVector3(); } set { posVec3 = new ExVec3(value); } }
        public BodyAtom candidate { get; set; }

    }

	public class BodyBond
	{
        public enum BodyBondType
        {
            BD_SINGLE = 1,
            BD_DOUBLE = 2,
            BD_TRIPLE = 3
        }

        public string label { get; set; }
        public List<UInt32> connects { get; set; }
        public BodyBond.BodyBondType btype { get; set; }
        public UInt32 id { get; set; }
    	
        /// <summary>
        /// Creates connects so ids can be added without a null check.
        /// </summary>
        public BodyBond()
        {
            connects = new List<uint>();
        }
	}

	public class CandAtom
    {
        public string chem { get; set; }
        public string label { get; set; }
        public Int32 occurs { get; set; }
    }

    /// <summary>
    /// Exercise class, containing global exercise data like the id, name and description
    /// </summary>
    public class ExerciseImpl : Exercise
    {
        /// <summary>
        /// Holds each ExerciseField whose property or add method was used since the last clear. It
        /// starts with All, and assigning an unchanged value still records the field.
        /// </summary>
        private HashSet<ExerciseField> modifiedFields;

        private string id;

        private string name;
        public Dictionary<string, string> localeName;

        private string description;
        public Dictionary<string, string> localeDescription;

        private string information;
        public Dictionary<string, string> localeInformation;

        private List<string> funfacts;
        public Dictionary<string, List<string>> localeFunfacts;

        private uint difficulty;

        private Atombau data;

        private StyleList styles;

        private ExerciseStyle estyle;

        private uint version;

        private int position;

        private ExerciseState state;

        private ExerciseType type;

        private bool highlightInvalid;

        private string server;

        private bool solvable;

        private float timeInExercise; // how much time has been spent on this exercise

        private HashSet<string> availableLanguageLocales; // Available locales; bsp: en-gb, de-de

        /// <summary>
        /// JsonIgnore keeps the tracking set out of JSON. The getter hands out the live set, not a
        /// copy, so changes made through it affect this exercise.
        /// </summary>
        [JsonIgnore]
        public HashSet<ExerciseField> ModifiedFields
        {
            get { return modifiedFields; }
        }

        /// <summary>
        /// Also removes the All entry the constructor adds, so afterwards only fields assigned
        /// later are listed.
        /// </summary>
        public void clearModifiedFields()
        {
            modifiedFields.Clear();
        }

        /// <summary>
        /// Default constructor
        /// Initializes all Variables
        /// </summary>
        public ExerciseImpl()
        {
            localeName = new Dictionary<string, string>();
            localeDescription = new Dictionary<string, string>();
            localeInformation = new Dictionary<string, string>();
            localeFunfacts = new Dictionary<string, List<string>>();
            availableLanguageLocales = new HashSet<string>();
            modifiedFields = new HashSet<ExerciseField>();
            // A new exercise is marked All until cleared. Json.NET also calls this constructor
            // before its setters, so a freshly loaded exercise shows All plus each field that was
            // set.
            modifiedFields.Add(ExerciseField.All);
        }

        /// <summary>
        /// Each settable property below follows this pattern: store the value, then add its own
        /// ExerciseField to modifiedFields.
        /// </summary>
        public string Id
        {
            get { return id; }
            set
            {
                id = value;
                if (!modifiedFields.Contains(ExerciseField.Id))
                {
                    modifiedFields.Add(ExerciseField.Id);
                }
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                if (!modifiedFields.Contains(ExerciseField.Name))
                {
                    modifiedFields.Add(ExerciseField.Name);
                }
            }
        }

        /// <summary>
        /// The first non-empty name becomes the plain Name; later locales only go into localeName.
        /// Example: addName("en-gb", "Water") then addName("de-de", "Wasser") leaves Name as
        /// "Water" with both entries in localeName. A repeated locale overwrites its entry. The
        /// field is written directly, so the setter is skipped, but Name is still marked modified.
        /// </summary>
        public void addName(string locale, string name)
        {
            if (string.IsNullOrEmpty(this.name))
            {
                this.name = name;
            }
            localeName[locale] = name;
            if (!modifiedFields.Contains(ExerciseField.Name))
            {
                modifiedFields.Add(ExerciseField.Name);
            }
            availableLanguageLocales.Add(locale);
        }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                if (!modifiedFields.Contains(ExerciseField.Description))
                {
                    modifiedFields.Add(ExerciseField.Description);
                }
            }
        }

        /// <summary>
        /// Works like addName: the first non-empty description becomes the plain Description, and
        /// every call stores its locale's entry.
        /// </summary>
        public void addDescription(string locale, string description)
        {
            if (string.IsNullOrEmpty(this.description))
            {
                this.description = description;
            }
            localeDescription[locale] = description;
            if (!modifiedFields.Contains(ExerciseField.Description))
            {
                modifiedFields.Add(ExerciseField.Description);
            }
            availableLanguageLocales.Add(locale);
        }


        public string Information
        {
            get { return information; }
            set
            {
                information = value;
                if (!modifiedFields.Contains(ExerciseField.Information))
                {
                    modifiedFields.Add(ExerciseField.Information);
                }
            }
        }

        /// <summary>
        /// Works like addName, for the information text.
        /// </summary>
        public void addInformation(string locale, string information)
        {
            if (string.IsNullOrEmpty(this.information))
            {
                this.information = information;
            }
            localeInformation[locale] = information;
            if (!modifiedFields.Contains(ExerciseField.Information))
            {
                modifiedFields.Add(ExerciseField.Information);
            }
            availableLanguageLocales.Add(locale);
        }

        // Json.NET would otherwise fill the fresh list the getter returns and never call the setter.
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<string> Funfacts
        {
            // When funfacts is null, a new empty list is returned each time and is not stored, so
            // items added to it are lost.
            get
            {
                if (funfacts == null)
                {
                    return new List<string>();
                }
                return funfacts;
            }
            set
            {
                funfacts = value;
                if (!modifiedFields.Contains(ExerciseField.Funfacts))
                {
                    modifiedFields.Add(ExerciseField.Funfacts);
                }
            }
        }

        /// <summary>
        /// The check is for null, not for an empty list, so an empty list from the first call stays
        /// as the plain Funfacts. The same list object goes into both funfacts and localeFunfacts,
        /// so a change to one shows in the other.
        /// </summary>
        public void addFunfact(string locale, List<string> funfacts)
        {
            if (this.funfacts == null)
            {
                this.funfacts = funfacts;
            }
            localeFunfacts[locale] = funfacts;
            if (!modifiedFields.Contains(ExerciseField.Funfacts))
            {
                modifiedFields.Add(ExerciseField.Funfacts);
            }
            availableLanguageLocales.Add(locale);
        }

        /// <summary>
        /// Goes through the setters, so all four fields are marked modified even when nothing
        /// changes. A locale with no entry gives empty strings and an empty list, not another
        /// locale's text. Example: if only "en-gb" was added, SwitchLanguage("de-de") sets Name to
        /// "".
        /// </summary>
        public void SwitchLanguage(string locale)
        {
            Name = localeName.ContainsKey(locale) ? localeName[locale] : "";
            Description = localeDescription.ContainsKey(locale) ? localeDescription[locale] : "";
            Information = localeInformation.ContainsKey(locale) ? localeInformation[locale] : "";
            Funfacts = localeFunfacts.ContainsKey(locale) ? localeFunfacts[locale] : new List<string>();
        }

        public uint Difficulty
        {
            get { return difficulty; }
            set
            {
                difficulty = value;
                if (!modifiedFields.Contains(ExerciseField.Difficulty))
                {
                    modifiedFields.Add(ExerciseField.Difficulty);
                }
            }
        }

        public Atombau Data
        {
            get { return data; }
            set
            {
                data = value;
                if (!modifiedFields.Contains(ExerciseField.Data))
                {
                    modifiedFields.Add(ExerciseField.Data);
                }
            }
        }

        public StyleList Styles
        {
            get { return styles; }
            set
            {
                styles = value;
                if (!modifiedFields.Contains(ExerciseField.Styles))
                {
                    modifiedFields.Add(ExerciseField.Styles);
                }
            }
        }

        public ExerciseStyle EStyle
        {
            get { return estyle; }
            set
            {
                estyle = value;
                if (!modifiedFields.Contains(ExerciseField.EStyle))
                {
                    modifiedFields.Add(ExerciseField.EStyle);
                }
            }
        }

        public uint Version
        {
            get { return version; }
            set
            {
                version = value;
                if (!modifiedFields.Contains(ExerciseField.Version))
                {
                    modifiedFields.Add(ExerciseField.Version);
                }
            }
        }

        public int Position
        {
            get { return position; }
            set
            {
                position = value;
                if (!modifiedFields.Contains(ExerciseField.Position))
                {
                    modifiedFields.Add(ExerciseField.Position);
                }
            }
        }

        public ExerciseState State
        {
            get { return state; }
            set
            {
                state = value;
                if (!modifiedFields.Contains(ExerciseField.State))
                {
                    modifiedFields.Add(ExerciseField.State);
                }
            }
        }

        public ExerciseType Type
        {
            get { return type; }
            set
            {
                type = value;
                if (!modifiedFields.Contains(ExerciseField.Type))
                {
                    modifiedFields.Add(ExerciseField.Type);
                }
            }
        }

        public bool HighlightInvalid
        {
            get { return highlightInvalid; }
            set
            {
                highlightInvalid = value;
                if (!modifiedFields.Contains(ExerciseField.HighlightInvalid))
                {
                    modifiedFields.Add(ExerciseField.HighlightInvalid);
                }
            }
        }

        public string Server
        {
            get { return server; }
            set
            {
                server = value;
                if (!modifiedFields.Contains(ExerciseField.Server))
                {
                    modifiedFields.Add(ExerciseField.Server);
                }
            }
        }

        public bool Solvable
        {
            get { return solvable; }
            set
            {
                solvable = value;
                if (!modifiedFields.Contains(ExerciseField.Solvable))
                {
                    modifiedFields.Add(ExerciseField.Solvable);
                }
            }
        }

        public float TimeInExercise
        {
            get { return timeInExercise; }
            set
            {
                timeInExercise = value;
                if (!modifiedFields.Contains(ExerciseField.TimeInExercise))
                {
                    modifiedFields.Add(ExerciseField.TimeInExercise);
                }
            }
        }

        /// <summary>
        /// Builds a new list from localeName's keys on each call. A locale given only a
        /// description, information or funfacts is therefore left out, even though the add methods
        /// record it in availableLanguageLocales.
        /// </summary>
        public List<string> AvailableLanguageCodes
        {
            get { return new List<string>(localeName.Keys.AsEnumerable()); }
        }
    }

	public class ExerciseStyle
	{
        public enum BondStyle
        {
            BS_IMPLICIT = 1,
            BS_EXPLICIT = 2
        }

        /// <summary>
        /// Serialized through JsonProperty in place of slotcolor, which is JsonIgnore'd; each write
        /// to slotcolor replaces this wrapper.
        /// </summary>
        [JsonProperty] private ExColor slotColorStyle;
        public ExerciseStyle.BondStyle bstyle { get; set; }
        public double slotradius { get; set; }
        [JsonIgnore]
        public Color slotcolor { get { return slotColorStyle.toColor(); ; } set { slotColorStyle = new ExColor(value); } }

	}
}
