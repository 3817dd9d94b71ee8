/*
 * Builds an Exercise from JSON that has already been turned into nested Dictionary<string, object>
 * and List<object> values. JsonToExercise is the entry point: it fills the texts through
 * JsonToText, then parses the "data" section into an Atombau of bodies, candidate atoms and, for
 * reactions, reaction steps, and then adds styles and defaults. The id sets and the structure
 * dictionary are created once per call and passed to every body parse and to the step parse, so
 * body and bond ids stay unique across bodies and steps start from the structures the bodies set
 * up. Optional keys are tested with Exists; keys read without that test are required, and the
 * dictionary indexer throws when one is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// Parses exercises from json
    /// </summary>
    class ExerciseParser
    {
        /// <summary>
        /// Parses an Json representation of an Exercise into an exercise Object they prototype defines the contract of a Dictionary.
        /// </summary>
        /// <param name="json">A Dictionary of String to object, where object is Dictionary of string to string or array.</param>
        /// <param name="langCode">The language code that is applied to the exercise</param>
        /// <returns>A new Exercise Object based on the Json</returns>
        public static Exercise JsonToExercise(Dictionary<string, object> json, string langCode)
        {
            Exercise exercise = new ExerciseImpl();
            // Id and difficulty are optional; when either is absent or empty, the exercise keeps
            // whatever value ExerciseImpl starts with.
            if (Exists(json, "id"))
                exercise.Id = json["id"].ToString();


            JsonToText(json, langCode, exercise);


            // The value is parsed from its string form with the invariant culture, so the JSON
            // number 3 and the string "3" both give 3.
            if (Exists(json, "difficulty"))
                exercise.Difficulty = Convert.ToUInt32(json["difficulty"].ToString(), CultureInfo.InvariantCulture);

            if (Exists(json, "data"))
            {
                Dictionary<string, object> data = json["data"] as Dictionary<string, object>;
                Atombau atombau = new Atombau();
                // atomIdCollection holds the body ids already taken, bondIdCollection holds the
                // bond ids, and structureCollection maps each final body id to the ids of its
                // atoms.
                var atomIdCollection = new HashSet<uint>();
                var bondIdCollection = new HashSet<uint>();
                var structureCollection = new Dictionary<uint, List<uint>>();

                // A reaction reads a "bodies" list plus "steps", while any other exercise reads a
                // single "body" and gets no steps; isReaction defaults to false.
                bool isReaction = false;
                if (Exists(data, "isReaction"))
                    isReaction = Convert.ToBoolean(data["isReaction"].ToString());

                if (isReaction)
                {
                    if (Exists(data, "bodies"))
                        foreach (object body in data["bodies"] as List<object>)
                            atombau.bodies.Add(JsonToExerciseBody(body as Dictionary<string, object>, atomIdCollection, bondIdCollection, structureCollection));
                    // Steps are parsed only after every body, because JsonToReactionSteps starts
                    // from structureCollection as the bodies left it, and bond change steps
                    // replace its contents in step order.
                    if (Exists(data, "steps"))
                        atombau.stepTransformations = JsonToReactionSteps(data["steps"] as List<object>, atombau.bodies, structureCollection);
                    // A reaction's stateIndex is set to -1, while a single-body exercise keeps the
                    // Atombau default.
                    atombau.stateIndex = -1;
                }
                else
                    if (Exists(data, "body"))
                        atombau.bodies.Add(JsonToExerciseBody(data["body"] as Dictionary<string, object>, atomIdCollection, bondIdCollection, structureCollection));


                // Only an exercise with candidate atoms is marked solvable; without "cands",
                // Solvable keeps its default.
                if (Exists(data, "cands"))
                {
                    atombau.cands = JsonToExerciseCands(data["cands"] as Dictionary<string, object>);
                    exercise.Solvable = true;
                }

                exercise.Data = atombau;
            }


            // Styles keep their file order, and each entry must carry every key that
            // JsonToExerciseStyle reads.
            if (Exists(json, "styles"))
            {
                StyleList styles = new StyleList();

                foreach (object style in json["styles"] as List<object>)
                    styles.elems.Add(JsonToExerciseStyle(style as Dictionary<string, object>));
                exercise.Styles = styles;
            }

            // Without "estyle", slots get implicit bonds, an opaque mid-grey colour (0.5, 0.5,
            // 0.5, 1) and radius 1.
            if (!Exists(json, "estyle"))
            {
                ExerciseStyle estyle = new ExerciseStyle();
                estyle.bstyle = ExerciseStyle.BondStyle.BS_IMPLICIT;
                estyle.slotcolor = new Color(0.5f, 0.5f, 0.5f, 1f);
                estyle.slotradius = 1.0;
                exercise.EStyle = estyle;
            } else
            {
                // With "estyle" present, the keys bstyle, color and radius are all required; any
                // bstyle other than "implicit", such as "explicit" or a misspelling, gives
                // explicit bonds.
                ExerciseStyle estyle = new ExerciseStyle();
                Dictionary<string, object> data = json["estyle"] as Dictionary<string, object>;
                if (data["bstyle"].ToString() == "implicit")
                    estyle.bstyle = ExerciseStyle.BondStyle.BS_IMPLICIT;
                else estyle.bstyle = ExerciseStyle.BondStyle.BS_EXPLICIT;
                estyle.slotcolor = JsonToColor(data["color"]);
                estyle.slotradius = Convert.ToDouble(data["radius"].ToString(), CultureInfo.InvariantCulture);
                exercise.EStyle = estyle;
            }


            // Version and Position both fall back to 0 when they are absent or empty.
            if (Exists(json, "version"))
                exercise.Version = Convert.ToUInt32(json["version"].ToString(), CultureInfo.InvariantCulture);
            else
                exercise.Version = 0;
            if (Exists(json, "position"))
                exercise.Position = Convert.ToInt32(json["position"].ToString(), CultureInfo.InvariantCulture);
            else
                exercise.Position = 0;
            // Every parsed exercise starts in state ES_NEW with type ET_ATOMBAU; no JSON key is
            // read for either.
            exercise.State = ExerciseState.ES_NEW;
            exercise.Type = ExerciseType.ET_ATOMBAU;

            // HighlightInvalid is on unless the JSON gives a value that parses as false.
            if (!Exists(json, "highlightinvalid"))
                exercise.HighlightInvalid = true;
            else
                exercise.HighlightInvalid = Convert.ToBoolean(json["highlightinvalid"].ToString(), CultureInfo.InvariantCulture);
            return exercise;
        }

		/// <summary>
		/// Parses Name, Description and Information translations from Json and adds them to the exercise.
		/// </summary>
		/// <param name="json">The exercise object in json.</param>
		/// <param name="langCode">The languagecode of the app.</param>
		/// <param name="exercise">The exercise object under construction.</param>
		private static void JsonToText (Dictionary<string, object> json, string langCode, Exercise exercise)
		{
			// Empty name, description and information entries are added for langCode before any
			// JSON text, so that code has all three even when the JSON gives none for it.
			exercise.addName (langCode, "");
			exercise.addDescription (langCode, "");
			exercise.addInformation (langCode, "");

			// Only the keys of the "locale" object are used, each naming a language whose texts
			// are read from the top-level entry with the same key; for example, locale {"de": …}
			// makes it read json["de"]["name"], so that top-level entry must exist or the indexer
			// throws.
			if (json.ContainsKey ("locale")) {
				foreach (var localeAttribute in json ["locale"] as Dictionary<string, object>) {
					var textItem = json [localeAttribute.Key] as Dictionary<string, object>;
					if (Exists(textItem, "name")) {
						exercise.addName (localeAttribute.Key, textItem ["name"].ToString ());
					}
					if (Exists(textItem, "description")) {
						exercise.addDescription (localeAttribute.Key, textItem ["description"].ToString ());
					}
					if (Exists(textItem, "information")) {
						exercise.addInformation (localeAttribute.Key, textItem ["information"].ToString ());
					}
					// In the locale branch, fun facts are added even when the list is empty, each
					// converted with ToString.
					if (Exists(textItem, "funfacts")) {
						List <string> funFacts = new List <string>();
						foreach (var funFact in textItem["funfacts"] as List <object>) {
							funFacts.Add(funFact.ToString());
						}
						exercise.addFunfact(localeAttribute.Key, funFacts);
					}
				}
			} else {
				// Without "locale", the flat name, description, information and funfacts keys are
				// all stored under langCode.
				if (Exists (json, "name")) {
					exercise.addName (langCode, json ["name"].ToString ());
				}
				if (Exists (json, "description")) {
					exercise.addDescription (langCode, json ["description"].ToString ());
				}
				if (Exists (json, "information")) {
					exercise.addInformation (langCode, json ["information"].ToString ());
				}
				if (Exists (json, "funfacts")) {
					var funFacts = json ["funfacts"] as List <object>;
					// In this branch, an empty or non-list funfacts value adds nothing.
					if (funFacts != null && funFacts.Count > 0) {
						var funFactsStrings = new List <string> ();
						foreach (var funFact in json ["funfacts"] as List <object>) {
							funFactsStrings.Add (funFact.ToString ());
						}
						exercise.addFunfact (langCode, funFactsStrings);
					}
				}
			}

			// SwitchLanguage(langCode) is called only after the texts of every language have been
			// added.
			exercise.SwitchLanguage (langCode);
		}

        /// <summary>
        /// Parses an Json representation of a WASBody into an WASBody Object
        /// </summary>
        /// <param name="json">a Dictionary of string to object, where object is a Dictionary of string to string or array</param>
        /// <returns>A new WASBody object based on the Json</returns>
        private static WASBody JsonToExerciseBody(Dictionary<string, object> json, HashSet<uint> atomIdCollection, HashSet<uint> bondIdCollection, Dictionary<uint, List<uint>> structureCollection)
        {
            // Reads one body and registers its id and atom ids in the shared collections, so the
            // order of calls decides which of two equal ids keeps its value.
            WASBody body = new WASBody();
            if (Exists(json, "id"))
            {
                // A body id that is already taken in this exercise is raised by 65536 and then by
                // one until it is free: with ids 5, 5 and 5, the bodies get 5, 65541 and 65542.
                uint id = Convert.ToUInt32(json["id"].ToString(), CultureInfo.InvariantCulture);

                if (atomIdCollection.Contains(id))
                {
                    id += 65536; //65536 = 2^16

                    while (atomIdCollection.Contains(id))
                        ++id;
                }

                atomIdCollection.Add(id);
                body.id = id;
            }
            // A body without a name is called "Body_" plus its final id, for example "Body_7".
            if (Exists(json, "name"))
                body.name = json["name"].ToString();
            else
                body.name = "Body_" + body.id;
            if (Exists(json, "atoms"))
            {
                foreach (object _atom in json["atoms"] as List<object>)
                {
                    // Each atom needs style_label, pos (three entries), chem and id, while atype
                    // and charge are optional.
                    Dictionary<string, object> atom = _atom as Dictionary<string, object>;
                    BodyAtom ba = new BodyAtom();
                    ba.label = atom["style_label"].ToString();
                    List<object> pos = atom["pos"] as List<object>;
                    Vector3 p;
                    // Commas are turned into points, so both "1,5" and "1.5" read as 1.5 under the
                    // invariant culture.
                    p.x = Convert.ToSingle(pos[0].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    p.y = Convert.ToSingle(pos[1].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    // The z coordinate is negated, mirroring the file's z axis; translation
                    // vectors are mirrored the same way, and rotations get matching negated Euler
                    // x and y angles.
                    p.z = -Convert.ToSingle(pos[2].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    ba.pos = p;

                    // Only atype "slot" gives AT_SLOT; a missing atype or any other value gives
                    // AT_FILLED.
                    if(atom.ContainsKey("atype") && atom["atype"].ToString() == "slot") {
                        ba.atype = BodyAtom.BodyAtomType.AT_SLOT;
                    } else ba.atype = BodyAtom.BodyAtomType.AT_FILLED;
                    ba.chem = atom["chem"].ToString();
                    // Atom ids are stored exactly as read, without the shifting applied to body
                    // and bond ids.
                    ba.id = Convert.ToUInt32(atom["id"].ToString(), CultureInfo.InvariantCulture);

                    if (Exists(atom, "charge"))
                        ba.charge = Convert.ToInt16(atom["charge"].ToString(), CultureInfo.InvariantCulture);

                    body.atoms.Add(ba);
                }
            }
            // The body's atom ids are recorded under its final, possibly shifted id;
            // Dictionary.Add throws if that id is already a key.
            structureCollection.Add(body.id, body.atoms.Select(a => a.id).ToList());

            if (Exists(json, "bonds"))
            {
                foreach (object _bond in json["bonds"] as List<object>)
                {
                    Dictionary<string, object> bond = _bond as Dictionary<string, object>;
                    BodyBond bb = new BodyBond();
                    // Each bond needs style_label, a connects list with at least two entries, and
                    // btype.
                    bb.label = bond["style_label"].ToString();
                    List<object> connects = bond["connects"] as List<object>;
                    // Only the first two connects entries are read, as the bond's two ends.
                    bb.connects.Add(Convert.ToUInt32(connects[0], CultureInfo.InvariantCulture));
                    bb.connects.Add(Convert.ToUInt32(connects[1], CultureInfo.InvariantCulture));
                    body.bonds.Add(bb);
                    string btype = bond["btype"].ToString();
                    // "single" and "double" map directly; any other btype, including "triple" or a
                    // misspelling, gives a triple bond.
                    if (btype == "single")
                        bb.btype = BodyBond.BodyBondType.BD_SINGLE;
                    else if (btype == "double")
                        bb.btype = BodyBond.BodyBondType.BD_DOUBLE;
                    else bb.btype = BodyBond.BodyBondType.BD_TRIPLE;

                    // Bond ids share one set across all bodies and are shifted the same way as
                    // body ids, so a second bond id 2 becomes 65538.
                    if (bond.ContainsKey("id"))
                    {
                        uint id = Convert.ToUInt32(bond["id"].ToString(), CultureInfo.InvariantCulture);

                        if (bondIdCollection.Contains(id))
                        {
                            id += 65536; //65536 = 2^16

                            while (bondIdCollection.Contains(id))
                                ++id;
                        }

                        bondIdCollection.Add(id);
                        bb.id = id;
                    }
                }
            }
            return body;
        }

        /// <summary>
        /// Parses an Json representation of a set of WASCand into an WASCand Object.
        /// </summary>
        /// <param name="json">a Dictionary of string to object, where object is a Dictionary of string to string or array.</param>
        /// <returns>A new WASCand object based on the Json.</returns>
        private static WASCandidates JsonToExerciseCands(Dictionary<string, object> json)
        {
            // The "catoms" list is required; each candidate needs label and chem, and occurs
            // defaults to 100 when it is absent or empty.
            WASCandidates cands = new WASCandidates();

            foreach (object _cand in json["catoms"] as List<object>)
            {
                Dictionary<string, object> cand = _cand as Dictionary<string, object>;
                CandAtom candAtom = new CandAtom();
                candAtom.label = cand["label"].ToString();
                candAtom.chem = cand["chem"].ToString();

                if (Exists(cand, "occurs"))
                    candAtom.occurs = Convert.ToInt32(cand["occurs"].ToString(), CultureInfo.InvariantCulture);
                else candAtom.occurs = 100;
                cands.catoms.Add(candAtom);
            }
            return cands;
        }

        /// <summary>
        /// Steps keep their file order; a step without stype, with an unknown stype, or whose
        /// parser returns None is dropped without an error, and later steps simply move up.
        /// </summary>
        private static List<ReactionStepContainer> JsonToReactionSteps(List<object> jsonArray, List<WASBody> wasBodies, Dictionary<uint, List<uint>> previousStructures)
        {
            var steps = new List<ReactionStepContainer>();

            foreach (object _step in jsonArray)
            {
                Dictionary<string, object> step = _step as Dictionary<string, object>;

                if (Exists(step, "stype")) {
                    string stype = step["stype"].ToString();
                    switch (stype) {
                        case "translation":
                            JsonToTranslationStep(step).ExecSome(rs => { steps.Add(rs); });
                            break;
                        case "rotation":
                            JsonToRotationStep(step).ExecSome(rs => { steps.Add(rs); });
                            break;
                        case "changebond":
                            // Only bond change steps receive the bodies and the shared structure
                            // map, which they read and replace in step order.
                            JsonToBondChangeStep(step, wasBodies, previousStructures).ExecSome(rs => { steps.Add(rs); });
                            break;
                        case "adjustbond":
                            JsonToAdjustStep(step).ExecSome(rs => { steps.Add(rs); });
                            break;
                        default:
                            continue;
                    }
                }
            }

            return steps;
        }


        private static Option<ReactionStepContainer> JsonToTranslationStep(Dictionary<string, object> data) {
            // Without an "id", the step gets a random id from 65536 to 131072, since Random.value
            // lies in [0, 1]; for example, 0.5 gives 98304.
            uint id = (uint)(UnityEngine.Random.value * 65536 + 65536);
            if (Exists(data, "id")) {
                id = Convert.ToUInt32(data["id"].ToString(), CultureInfo.InvariantCulture);
            }
            TranslationStep step = new TranslationStep(id);
            // Speed defaults to 1 when it is absent or empty.
            if (Exists(data, "speed")) {
                step.Speed = Convert.ToSingle(data["speed"].ToString(), CultureInfo.InvariantCulture);
            } else {
                step.Speed = 1f;
            }


            // A translation step needs a "transformations" list, and every entry needs structid
            // and vector; a single incomplete entry makes the whole step None.
            if (Exists(data, "transformations")) {
                foreach (object elem in data["transformations"] as List<object>) {
                    Dictionary<string, object> _elem = elem as Dictionary<string, object>;

                    uint structId = 0;
                    if (Exists(_elem, "structid")) {
                        structId = Convert.ToUInt32(_elem["structid"], CultureInfo.InvariantCulture);
                    } else {
                        return Option<ReactionStepContainer>.None;
                    }

                    if (Exists(_elem, "vector")) {
                        List<object> vec = _elem["vector"] as List<object>;

                        // Vector entries are converted directly, without the comma replacement
                        // used for atom positions, and z is negated to match the mirrored
                        // positions.
                        Vector3 trans = new Vector3(Convert.ToSingle(vec[0], CultureInfo.InvariantCulture), Convert.ToSingle(vec[1], CultureInfo.InvariantCulture), -Convert.ToSingle(vec[2], CultureInfo.InvariantCulture));

                        step.AddTrafo(structId, trans);
                    } else {
                        return Option<ReactionStepContainer>.None;
                    }
                }
            } else {
                return Option<ReactionStepContainer>.None;
            }



            return Option<ReactionStepContainer>.Some(new ReactionStepContainer(step));
        }



        /// <summary>
        /// Unlike a translation step, a rotation step without "transformations" is still returned,
        /// with no transformations added; one entry lacking structid or quaternion still rejects
        /// the whole step.
        /// </summary>
        private static Option<ReactionStepContainer> JsonToRotationStep(Dictionary<string, object> data) {
            uint id = (uint)(UnityEngine.Random.value * 65536 + 65536);
            if (Exists(data, "id")) {
                id = Convert.ToUInt32(data["id"].ToString(), CultureInfo.InvariantCulture);
            }
            RotationStep step = new RotationStep(id);
            if (Exists(data, "speed")) {
                step.Speed = Convert.ToSingle(data["speed"].ToString(), CultureInfo.InvariantCulture);
            } else {
                step.Speed = 1f;
            }


            if (Exists(data, "transformations")) {
                foreach (object elem in data["transformations"] as List<object>) {
                    Dictionary<string, object> _elem = elem as Dictionary<string, object>;

                    uint structId = 0;
                    if (Exists(_elem, "structid") && Exists(_elem, "quaternion")) {
                        structId = Convert.ToUInt32(_elem["structid"], CultureInfo.InvariantCulture);

                        List<object> quat = _elem["quaternion"] as List<object>;
                        // The four numbers are read in x, y, z, w order, which is the argument
                        // order of Unity's Quaternion constructor.
                        Quaternion rot = new Quaternion(
                            Convert.ToSingle(quat[0], CultureInfo.InvariantCulture),
                            Convert.ToSingle(quat[1], CultureInfo.InvariantCulture),
                            Convert.ToSingle(quat[2], CultureInfo.InvariantCulture),
                            Convert.ToSingle(quat[3], CultureInfo.InvariantCulture));

                        // Negating the Euler x and y angles mirrors the rotation in the z axis,
                        // consistent with the negated z of positions and vectors.
                        var eulerRot = rot.eulerAngles;
                        eulerRot.x = -eulerRot.x;
                        eulerRot.y = -eulerRot.y;
                        rot.eulerAngles = eulerRot;

                        step.AddTrafo(structId, rot);
                    } else {
                        return Option<ReactionStepContainer>.None;
                    }
                }
            }

            return Option<ReactionStepContainer>.Some(new ReactionStepContainer(step));
        }

        /// <summary>
        /// An adjust step needs "transformations", but an entry missing pivot, toRotate,
        /// stretchedFactor or quaternion is skipped on its own and does not reject the step, so the
        /// step can end up with no adjustments.
        /// </summary>
        private static Option<ReactionStepContainer> JsonToAdjustStep(Dictionary<string, object> data) {
            uint id = (uint)(UnityEngine.Random.value * 65536 + 65536);
            if (Exists(data, "id")) {
                id = Convert.ToUInt32(data["id"].ToString(), CultureInfo.InvariantCulture);
            }
            AdjustStep step = new AdjustStep(id);

            float speed = 1f;
            if (Exists(data, "speed")) {
                speed = Convert.ToSingle(data["speed"].ToString(), CultureInfo.InvariantCulture);
            }
            step.Speed = speed;

            if (Exists(data, "transformations")) {
                foreach (object elem in data["transformations"] as List<object>) {
                    Dictionary<string, object> _elem = elem as Dictionary<string, object>;

                    if (Exists(_elem, "pivot") && Exists(_elem, "toRotate") && Exists(_elem, "stretchedFactor") && Exists(_elem, "quaternion")) {

                        List<object> quat = _elem["quaternion"] as List<object>;
                        Quaternion rot = new Quaternion(
                            Convert.ToSingle(quat[0], CultureInfo.InvariantCulture),
                            Convert.ToSingle(quat[1], CultureInfo.InvariantCulture),
                            Convert.ToSingle(quat[2], CultureInfo.InvariantCulture),
                            Convert.ToSingle(quat[3], CultureInfo.InvariantCulture));

                        var eulerRot = rot.eulerAngles;
                        eulerRot.x = -eulerRot.x;
                        eulerRot.y = -eulerRot.y;
                        rot.eulerAngles = eulerRot;


                        // The pivot and toRotate values are converted as uint ids and the stretch
                        // factor as float, then passed together with the mirrored rotation.
                        step.AddAdjustment(Convert.ToUInt32(_elem["pivot"], CultureInfo.InvariantCulture),
                                Convert.ToUInt32(_elem["toRotate"], CultureInfo.InvariantCulture),
                                Convert.ToSingle(_elem["stretchedFactor"], CultureInfo.InvariantCulture),
                                rot);

                    }
                }
            } else {
                return Option<ReactionStepContainer>.None;
            }
            return Option<ReactionStepContainer>.Some(new ReactionStepContainer(step));
        }

        /// <summary>
        /// Bond change steps also carry structure snapshots, so they are the only steps that read
        /// and rewrite the structure map shared with the body parse.
        /// </summary>
        private static Option<ReactionStepContainer> JsonToBondChangeStep(Dictionary<string, object> data, List<WASBody> wasBodies, Dictionary<uint, List<uint>> previousStructures) {
            uint id = (uint)(UnityEngine.Random.value * 65536 + 65536);
            if (Exists(data, "id")) {
                id = Convert.ToUInt32(data["id"].ToString(), CultureInfo.InvariantCulture);
            }
            BondChangeStep step = new BondChangeStep(id);

            if (Exists(data, "speed")) {
                step.Speed = Convert.ToSingle(data["speed"].ToString(), CultureInfo.InvariantCulture);
            } else {
                step.Speed = 1f;
            }

            // The stored flag is the inverse of "solvable": true calls InitSolved(false) and false
            // calls InitSolved(true), while without the key InitSolved is never called.
            if (Exists(data, "solvable")) {
                step.InitSolved(!Convert.ToBoolean(data["solvable"].ToString(), CultureInfo.InvariantCulture));
            }

            // Each entry needs an "id" (the structure id, read from "id" and not "structid") and
            // exactly two "changes"; otherwise the whole step is None.
            if (Exists(data, "transformations")) {
                foreach (object elem in data["transformations"] as List<object>) {
                    Dictionary<string, object> _elem = elem as Dictionary<string, object>;

                    uint structId = 0;
                    if (Exists(_elem, "id")) {
                        structId = Convert.ToUInt32(_elem["id"], CultureInfo.InvariantCulture);
                    } else {
                        return Option<ReactionStepContainer>.None;
                    }

                    if (Exists(_elem, "changes")) {
                        var changes = _elem["changes"] as List<object>;
                        if (changes.Count == 2) {
                            uint? atom1Id = null;
                            uint? atom2Id = null;
                            int atom1_bondOrderBefore = 0;
                            int atom1_bondOrderAfter = 0;
                            int atom2_bondOrderBefore = 0;
                            int atom2_bondOrderAfter = 0;
                            // The changes are read by position, the first as atom 1 and the second
                            // as atom 2, each with its bond order before and after.
                            for (int i = 0; i < 2; i++) {
                                var change = changes[i] as Dictionary<string, object>;
                                if (Exists(change, "atomid") && Exists(change, "before") && Exists(change, "after")) {
                                    if (i == 0) {
                                        atom1Id = Convert.ToUInt32(change["atomid"], CultureInfo.InvariantCulture);
                                        atom1_bondOrderBefore = Convert.ToInt32(change["before"], CultureInfo.InvariantCulture);
                                        atom1_bondOrderAfter = Convert.ToInt32(change["after"], CultureInfo.InvariantCulture);
                                    } else {
                                        atom2Id = (Convert.ToUInt32(change["atomid"], CultureInfo.InvariantCulture));
                                        atom2_bondOrderBefore = Convert.ToInt32(change["before"], CultureInfo.InvariantCulture);
                                        atom2_bondOrderAfter = Convert.ToInt32(change["after"], CultureInfo.InvariantCulture);
                                    }
                                }
                            }
                            // If either change lacks atomid, before or after, this entry adds
                            // nothing, but the step is still kept.
                            if (atom1Id != null && atom2Id != null) {
                                step.AddChange(structId, (uint)atom1Id, atom1_bondOrderBefore, atom1_bondOrderAfter, (uint)atom2Id, atom2_bondOrderBefore, atom2_bondOrderAfter);
                            }

                        } else {
                            return Option<ReactionStepContainer>.None;
                        }
                    } else {
                        return Option<ReactionStepContainer>.None;
                    }
                }
            }

            // A non-empty NewStructures list replaces the shared map: the current map is copied
            // into ReverseStructures, cleared, and refilled with the new structures, which also go
            // to ForwardStructures. For example, bodies 1:[a,b] and 2:[c] with a new structure
            // 3:[a,b,c] give Reverse {1, 2} and Forward {3}, and the next bond change step then
            // snapshots only {3}.
            if (Exists(data, "NewStructures")) {
                var newStructures = data["NewStructures"] as List<object>;
                if (newStructures.Count > 0) {
                    foreach (KeyValuePair<uint, List<uint>> structure in previousStructures) {
                        // Each list is copied, so later changes to the shared map do not alter
                        // this step's reverse data.
                        step.ReverseStructures.Add(structure.Key, new List<uint>(previousStructures[structure.Key]));
                    }

                    previousStructures.Clear();
                    foreach (object elem in newStructures) {
                        Dictionary<string, object> _elem = elem as Dictionary<string, object>;
                        // Entries missing structid or atoms are skipped after the map has already
                        // been cleared, so they are left out of the new map.
                        if (Exists(_elem, "structid") && Exists(_elem, "atoms")) {
                            List<object> _atoms = _elem["atoms"] as List<object>;

                            List<uint> atoms = new List<uint>(_atoms.Count);
                            for (int i = 0; i < _atoms.Count; ++i) {
                                atoms.Add(Convert.ToUInt32(_atoms[i], CultureInfo.InvariantCulture));
                            }
                            step.ForwardStructures.Add(Convert.ToUInt32(_elem["structid"], CultureInfo.InvariantCulture), atoms);
                            // A separate copy goes into the shared map, so the next step's
                            // snapshot never shares a list with this step's ForwardStructures.
                            previousStructures.Add(Convert.ToUInt32(_elem["structid"], CultureInfo.InvariantCulture), new List<uint>(atoms));
                        }

                    }
                }
            }

            return Option<ReactionStepContainer>.Some(new ReactionStepContainer(step));
        }

        /// <summary>
        /// Parses an Json representation of a set <see href="StyleElement">StyleElements</see> into a <see href="StyleElement"></see>
        /// </summary>
        /// <param name="json">A Dictionary of string to object, where object is a Dictionary of string to string or array.</param>
        /// <returns>A new StyleElement object based on the Json</returns>
        private static StyleElement JsonToExerciseStyle(Dictionary<string, object> json)
        {
            // The keys label, name, color, radius and id are all required; radius accepts a comma
            // as the decimal separator, so "0,7" reads as 0.7.
            return new StyleElement
            {
                label = json["label"].ToString(),
                name = json["name"].ToString(),
                color = JsonToColor(json["color"]),
                radius = Convert.ToDouble(json["radius"].ToString().Replace(",", "."), CultureInfo.InvariantCulture),
                id = Convert.ToUInt32(json["id"].ToString(), CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// Parses an List of OBject to an Color
        /// </summary>
        /// <param name="json">an List of Object that contains the Style Color Information</param>
        /// <returns>A new Unity Color Object</returns>
        private static Color JsonToColor(object json)
        {
            Color c;
            List<object> val = json as List<object>;
            // Each channel is an unsigned integer divided by 255: [255, 128, 0] gives (1, about
            // 0.502, 0), and alpha is 1 when only three values are given.
            c.r = (float)Convert.ToUInt32(val[0].ToString(), CultureInfo.InvariantCulture) / 255.0f;
            c.g = (float)Convert.ToUInt32(val[1].ToString(), CultureInfo.InvariantCulture) / 255.0f;
            c.b = (float)Convert.ToUInt32(val[2].ToString(), CultureInfo.InvariantCulture) / 255.0f;
            if (val.Count > 3)
                c.a = (float)Convert.ToUInt32(val[3].ToString(), CultureInfo.InvariantCulture) / 255.0f;
            else
                c.a = 1.0f;
            return c;
        }

        /// <summary>
        /// Does the json object contains a key
        /// </summary>
        /// <param name="data">a Dictionary of string to object, where object is a Dictionary of string to string or array</param>
        /// <param name="key">the key to be tested </param>
        /// <returns>Does the dictionary contains the key</returns>
        private static bool Exists(Dictionary<string, object> data, string key)
        {
            // A key counts as present only when its value is non-null and its string form is
            // non-empty, so "name": "" is treated like a missing name; data itself must not be
            // null.
            return data.ContainsKey(key) && data[key] != null && !String.IsNullOrEmpty(data[key].ToString());
        }
    }
}
