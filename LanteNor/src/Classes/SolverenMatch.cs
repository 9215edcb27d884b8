/*
 * Matches the cells of one data row against a table of criteria and reports which criteria rows
 * fit, and with which sign. Setup reads a criteria area indexed from 1 and fills shared per-column
 * arrays for up to ten columns, so it must run before match or match2. For each of the first sets
 * columns, starting at offset, match and match2 gather the criteria entries that fit the cell:
 * entries with the same text, entries whose text is "SUM" (which fit any value), and intervals
 * that contain the value. The per-column lists are then inner-joined on criteria row, so a row
 * survives only if every column had a fitting entry. The row's sign is positive when an even
 * number of its entries are negative.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LanteNor.Classes {
    /// <summary>
    /// Holds the criteria state that Setup writes and that match and match2 only read; the arrays
    /// stay null until Setup runs.
    /// </summary>
    internal class SolverenMatch {
        /// <summary>
        /// Interval entries for each criteria column, indexed by column. Each Setup overload starts
        /// all ten lists fresh, but only the three-argument overload adds entries to them.
        /// </summary>
        private readonly List<RangePart>[] rangeparts = new List<RangePart>[10];
        /// <summary>
        /// Exact-text entries for each criteria column, keyed by the entry's text. A key with no
        /// entries yields an empty sequence rather than an error.
        /// </summary>
        private readonly ILookup<string, SinglePart>[] singleparts = new ILookup<string, SinglePart>[10];

        /// <summary>
        /// Returns one tuple per joined combination: the criteria row, its sign, and a third
        /// element that every branch leaves null. sets must lie between 1 and 10, and column
        /// offset+i of datarow is tested against criteria column i.
        /// </summary>
        public List<Tuple<int, bool, string>> match(DataRow datarow, int sets, int offset) {
            var rvt = new List<Tuple<int, bool, string>>();

            // xsets[i] collects the candidate entries of criteria column i for this particular
            // data row.
            var xsets = new List<SinglePart>[sets];

            for (var i = 0; i < sets; i++) {
                // ToList copies the lookup group, so the AddRange below never changes the lookup.
                // The key match uses the default string comparer, so it is case-sensitive: a cell
                // "abc" does not meet a part "ABC".
                xsets[i] = singleparts[i][datarow[i + offset].ToString()].ToList();
                // Entries whose text is "SUM" are added whatever the cell holds, so they act as
                // wildcards for their criteria row.
                xsets[i].AddRange(singleparts[i]["SUM"].ToList());

                // Each interval that contains the value adds its own entry. A value inside two
                // intervals of the same criteria row therefore gives that row two candidates, and
                // the join yields one result for each.
                foreach (var part in rangeparts[i]) {
                    // The cell's runtime type picks the comparison: numeric types compare against
                    // the parsed bounds, and anything else compares as text. Both bounds are
                    // inclusive, so 5 fits the interval 1 to 5.
                    if (SolverenCore.IsNumeric(datarow[i + offset].GetType())) {
                        // The numeric bounds come from double.TryParse in Setup, so a bound text
                        // that is not a number counts as 0 here.
                        if (Convert.ToDouble(datarow[i + offset]) >= part.part1Numeric &&
                            Convert.ToDouble(datarow[i + offset]) <= part.part2Numeric) {
                            // Only the row and the sign matter once a value has fitted, so the new
                            // entry carries just those two.
                            xsets[i].Add(new SinglePart { row = part.row, isPositive = part.isPositive });
                        }
                    } else {
                        // Text comparison is ordinal and ignores case, so "b" fits "A" to "C".
                        // Digits compare character by character, so the text "10" fits "1" to "9",
                        // because '1' sorts before '9'.
                        if (string.Compare(datarow[i + offset].ToString(), part.part1, StringComparison.OrdinalIgnoreCase) >= 0 &&
                            string.Compare(datarow[i + offset].ToString(), part.part2, StringComparison.OrdinalIgnoreCase) <= 0) {
                            xsets[i].Add(new SinglePart { row = part.row, isPositive = part.isPositive });
                        }
                    }
                }
            }

            // One branch per number of columns. A sets of 0 matches no branch, so the method
            // returns an empty list.
            if (sets == 1) {
                // With a single column there is nothing to join, so every candidate becomes a
                // result.
                foreach (var simplepart in xsets[0].Select(singlepart1 => new SimplePart {
                    row = singlepart1.row,
                    isPositive1 = singlepart1.isPositive,
                })) {
                    // The sign starts positive and flips once for each negative entry, so it is
                    // positive exactly when the count of negatives is even.
                    var answ = true;

                    if (!simplepart.isPositive1) {
                        answ = !answ;
                    }

                    // The third tuple element is null in every branch.
                    var rv = new Tuple<int, bool, string>(simplepart.row, answ, null);
                    rvt.Add(rv);
                }
            } else if (sets == 2) {
                // Join is an inner equi-join on row: a row missing from either list is dropped. A
                // row with 2 candidates in the first list and 3 in the second gives 6 results.
                foreach (var simplepart in xsets[0].Join(xsets[1],
                        singlepart1 => singlepart1.row,
                        singlepart2 => singlepart2.row,
                        (singlepart1, singlepart2) => new SimplePart {
                            row = singlepart1.row,
                            isPositive1 = singlepart1.isPositive,
                            isPositive2 = singlepart2.isPositive
                        })
                    ) {
                    // Example: two negative entries flip the sign twice, so the result is true.
                    var answ = true;

                    if (!simplepart.isPositive1) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive2) {
                        answ = !answ;
                    }

                    var rv = new Tuple<int, bool, string>(simplepart.row, answ, null);
                    rvt.Add(rv);
                }
            } else if (sets == 3) {
                // The second join keys on singlepart2.row, which the first join already made equal
                // to singlepart1.row, so every member of a combination shares one row.
                foreach (var simplepart in xsets[0].Join(xsets[1],
                        singlepart1 => singlepart1.row,
                        singlepart2 => singlepart2.row,
                        (singlepart1, singlepart2) => new { singlepart1, singlepart2 }).Join(xsets[2],
                        e => e.singlepart2.row,
                        singlepart3 => singlepart3.row,
                        (e, singlepart3) => new SimplePart {
                            row = e.singlepart1.row,
                            isPositive1 = e.singlepart1.isPositive,
                            isPositive2 = e.singlepart2.isPositive,
                            isPositive3 = singlepart3.isPositive
                        })
                    ) {
                    var answ = true;

                    if (!simplepart.isPositive1) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive2) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive3) {
                        answ = !answ;
                    }

                    var rv = new Tuple<int, bool, string>(simplepart.row, answ, null);
                    rvt.Add(rv);
                }
            } else if (sets == 4) {
                // Each join wraps the previous result in a new anonymous object. The first entries
                // therefore sit deeper in the nesting, which is why their path has more e. steps.
                foreach (var simplepart in xsets[0].Join(xsets[1],
                        singlePart1 => singlePart1.row,
                        singlePart2 => singlePart2.row,
                        (singlePart1, singlePart2) => new { singlePart1, singlePart2 }).Join(xsets[2],
                        e => e.singlePart2.row,
                        singlePart3 => singlePart3.row,
                        (e, singlePart3) => new { e, singlePart3 }).Join(xsets[3],
                        e => e.singlePart3.row,
                        singlepart4 => singlepart4.row,
                        (e, singlepart4) => new SimplePart {
                            row = e.e.singlePart1.row,
                            isPositive1 = e.e.singlePart1.isPositive,
                            isPositive2 = e.e.singlePart2.isPositive,
                            isPositive3 = e.singlePart3.isPositive,
                            isPositive4 = singlepart4.isPositive
                        })
                    ) {
                    var answ = true;

                    if (!simplepart.isPositive1) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive2) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive3) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive4) {
                        answ = !answ;
                    }

                    var rv = new Tuple<int, bool, string>(simplepart.row, answ, null);
                    rvt.Add(rv);
                }
            } else if (sets == 5) {
                // With five columns the row and the first two signs are read three levels down,
                // through e.e.e.
                foreach (var simplepart in xsets[0].Join(xsets[1],
                        singlepart1 => singlepart1.row,
                        singlepart2 => singlepart2.row,
                        (singlepart1, singlepart2) => new { singlepart1, singlepart2 }).Join(xsets[2],
                            e => e.singlepart2.row,
                            singlepart3 => singlepart3.row,
                            (e, singlepart3) => new { e, singlepart3 }).Join(xsets[3],
                            e => e.singlepart3.row,
                            singlepart4 => singlepart4.row,
                            (e, singlepart4) => new { e, singlepart4 }).Join(xsets[4],
                            e => e.singlepart4.row,
                            singlepart5 => singlepart5.row,
                            (e, singlepart5) => new SimplePart {
                                row = e.e.e.singlepart1.row,
                                isPositive1 = e.e.e.singlepart1.isPositive,
                                isPositive2 = e.e.e.singlepart2.isPositive,
                                isPositive3 = e.e.singlepart3.isPositive,
                                isPositive4 = e.singlepart4.isPositive,
                                isPositive5 = singlepart5.isPositive
                            })
                    ) {
                    var answ = true;

                    if (!simplepart.isPositive1) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive2) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive3) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive4) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive5) {
                        answ = !answ;
                    }

                    var rv = new Tuple<int, bool, string>(simplepart.row, answ, null);
                    rvt.Add(rv);
                }
            } else if (sets == 6) {
                // The six-column case follows the same chain, one more nesting level deep.
                foreach (var simplepart in xsets[0].Join(xsets[1],
                        singlepart1 => singlepart1.row,
                        singlepart2 => singlepart2.row,
                        (singlepart1, singlepart2) => new { singlepart1, singlepart2 }).Join(xsets[2],
                            e => e.singlepart2.row,
                            singlepart3 => singlepart3.row,
                            (e, singlepart3) => new { e, singlepart3 }).Join(xsets[3],
                            e => e.singlepart3.row,
                            singlepart4 => singlepart4.row,
                            (e, singlepart4) => new { e, singlepart4 }).Join(xsets[4],
                            e => e.singlepart4.row,
                            singlepart5 => singlepart5.row,
                            (e, singlepart5) => new { e, singlepart5 }).Join(xsets[5],
                            e => e.singlepart5.row,
                            singlepart6 => singlepart6.row,
                            (e, singlepart6) => new SimplePart {
                                row = e.e.e.e.singlepart1.row,
                                isPositive1 = e.e.e.e.singlepart1.isPositive,
                                isPositive2 = e.e.e.e.singlepart2.isPositive,
                                isPositive3 = e.e.e.singlepart3.isPositive,
                                isPositive4 = e.e.singlepart4.isPositive,
                                isPositive5 = e.singlepart5.isPositive,
                                isPositive6 = singlepart6.isPositive
                            })
                    ) {
                    var answ = true;

                    if (!simplepart.isPositive1) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive2) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive3) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive4) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive5) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive6) {
                        answ = !answ;
                    }

                    var rv = new Tuple<int, bool, string>(simplepart.row, answ, null);
                    rvt.Add(rv);
                }
            } else if (sets == 7) {
                // From seven columns up, the chain is split into two statements. Join is a
                // deferred query, so nothing runs until the foreach below enumerates the full
                // chain.
                var Join = xsets[0].Join(xsets[1],
                    singlepart1 => singlepart1.row,
                    singlepart2 => singlepart2.row,
                    (singlepart1, singlepart2) => new { singlepart1, singlepart2 }).Join(xsets[2],
                    e => e.singlepart2.row,
                    singlepart3 => singlepart3.row,
                    (e, singlepart3) => new { e, singlepart3 }).Join(xsets[3],
                    e => e.singlepart3.row,
                    singlepart4 => singlepart4.row,
                    (e, singlepart4) => new { e, singlepart4 });

                // Continues the stored join with columns 4 to 6. The key for each step is the last
                // entry added, and it equals the shared row.
                foreach (var simplepart in Join.Join(xsets[4],
                        e => e.singlepart4.row,
                        singlepart5 => singlepart5.row,
                        (e, singlepart5) => new { e, singlepart5 }).Join(xsets[5],
                        e => e.singlepart5.row,
                        singlepart6 => singlepart6.row,
                        (e, singlepart6) => new { e, singlepart6 }).Join(xsets[6],
                        e => e.singlepart6.row,
                        singlepart7 => singlepart7.row,
                        (e, singlepart7) => new SimplePart {
                            row = e.e.e.e.e.singlepart1.row,
                            isPositive1 = e.e.e.e.e.singlepart1.isPositive,
                            isPositive2 = e.e.e.e.e.singlepart2.isPositive,
                            isPositive3 = e.e.e.e.singlepart3.isPositive,
                            isPositive4 = e.e.e.singlepart4.isPositive,
                            isPositive5 = e.e.singlepart5.isPositive,
                            isPositive6 = e.singlepart6.isPositive,
                            isPositive7 = singlepart7.isPositive
                        })
                    ) {
                    // Worked example: with isPositive1 false, isPositive2 true and isPositive3 false, the sign flips twice
                    // and ends true. The sign is the product of the individual signs.
                    var answ = true;

                    if (!simplepart.isPositive1) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive2) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive3) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive4) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive5) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive6) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive7) {
                        answ = !answ;
                    }

                    var rv = new Tuple<int, bool, string>(simplepart.row, answ, null);
                    rvt.Add(rv);
                }
            } else if (sets == 8) {
                // With eight columns, the first five are joined here and the remaining three are
                // joined in the foreach.
                var Join = xsets[0].Join(xsets[1],
                    singlepart1 => singlepart1.row,
                    singlepart2 => singlepart2.row,
                    (singlepart1, singlepart2) => new { singlepart1, singlepart2 }).Join(xsets[2],
                    e => e.singlepart2.row,
                    singlepart3 => singlepart3.row,
                    (e, singlepart3) => new { e, singlepart3 }).Join(xsets[3],
                    e => e.singlepart3.row,
                    singlepart4 => singlepart4.row,
                    (e, singlepart4) => new { e, singlepart4 }).Join(xsets[4],
                    e => e.singlepart4.row,
                    singlepart5 => singlepart5.row,
                    (e, singlepart5) => new { e, singlepart5 });

                foreach (var simplepart in Join.Join(xsets[5],
                        e => e.singlepart5.row,
                        singlepart6 => singlepart6.row,
                        (e, singlepart6) => new { e, singlepart6 }).Join(xsets[6],
                        e => e.singlepart6.row,
                        singlepart7 => singlepart7.row,
                        (e, singlepart7) => new { e, singlepart7 }).Join(xsets[7],
                        e => e.singlepart7.row,
                        singlepart8 => singlepart8.row,
                        (e, singlepart8) => new SimplePart {
                            row = e.e.e.e.e.e.singlepart1.row,
                            isPositive1 = e.e.e.e.e.e.singlepart1.isPositive,
                            isPositive2 = e.e.e.e.e.e.singlepart2.isPositive,
                            isPositive3 = e.e.e.e.e.singlepart3.isPositive,
                            isPositive4 = e.e.e.e.singlepart4.isPositive,
                            isPositive5 = e.e.e.singlepart5.isPositive,
                            isPositive6 = e.e.singlepart6.isPositive,
                            isPositive7 = e.singlepart7.isPositive,
                            isPositive8 = singlepart8.isPositive
                        })
                    ) {
                    var answ = true;

                    if (!simplepart.isPositive1) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive2) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive3) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive4) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive5) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive6) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive7) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive8) {
                        answ = !answ;
                    }

                    var rv = new Tuple<int, bool, string>(simplepart.row, answ, null);
                    rvt.Add(rv);
                }
            } else if (sets == 9) {
                // With nine columns, the first five are joined here and the remaining four are
                // joined in the foreach.
                var Join = xsets[0].Join(xsets[1],
                    singlepart1 => singlepart1.row,
                    singlepart2 => singlepart2.row,
                    (singlepart1, singlepart2) => new { singlepart1, singlepart2 }).Join(xsets[2],
                    e => e.singlepart2.row,
                    singlepart3 => singlepart3.row,
                    (e, singlepart3) => new { e, singlepart3 }).Join(xsets[3],
                    e => e.singlepart3.row,
                    singlepart4 => singlepart4.row,
                    (e, singlepart4) => new { e, singlepart4 }).Join(xsets[4],
                    e => e.singlepart4.row,
                    singlepart5 => singlepart5.row,
                    (e, singlepart5) => new { e, singlepart5 });

                foreach (var simplepart in Join.Join(xsets[5],
                        e => e.singlepart5.row,
                        singlepart6 => singlepart6.row,
                        (e, singlepart6) => new { e, singlepart6 }).Join(xsets[6],
                        e => e.singlepart6.row,
                        singlepart7 => singlepart7.row,
                        (e, singlepart7) => new { e, singlepart7 }).Join(xsets[7],
                        e => e.singlepart7.row,
                        singlepart8 => singlepart8.row,
                        (e, singlepart8) => new { e, singlepart8 }).Join(xsets[8],
                        e => e.singlepart8.row,
                        singlepart9 => singlepart9.row,
                        (e, singlepart9) => new SimplePart {
                            row = e.e.e.e.e.e.e.singlepart1.row,
                            isPositive1 = e.e.e.e.e.e.e.singlepart1.isPositive,
                            isPositive2 = e.e.e.e.e.e.e.singlepart2.isPositive,
                            isPositive3 = e.e.e.e.e.e.singlepart3.isPositive,
                            isPositive4 = e.e.e.e.e.singlepart4.isPositive,
                            isPositive5 = e.e.e.e.singlepart5.isPositive,
                            isPositive6 = e.e.e.singlepart6.isPositive,
                            isPositive7 = e.e.singlepart7.isPositive,
                            isPositive8 = e.singlepart8.isPositive,
                            isPositive9 = singlepart9.isPositive
                        })
                    ) {
                    var answ = true;

                    if (!simplepart.isPositive1) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive2) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive3) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive4) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive5) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive6) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive7) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive8) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive9) {
                        answ = !answ;
                    }

                    var rv = new Tuple<int, bool, string>(simplepart.row, answ, null);
                    rvt.Add(rv);
                }
            } else if (sets == 10) {
                // With ten columns, the first six are joined here and the remaining four are
                // joined in the foreach, five levels deep at the most nested point.
                var Join = xsets[0].Join(xsets[1],
                    singlepart1 => singlepart1.row,
                    singlepart2 => singlepart2.row,
                    (singlepart1, singlepart2) => new { singlepart1, singlepart2 }).Join(xsets[2],
                    e => e.singlepart2.row,
                    singlepart3 => singlepart3.row,
                    (e, singlepart3) => new { e, singlepart3 }).Join(xsets[3],
                    e => e.singlepart3.row,
                    singlepart4 => singlepart4.row,
                    (e, singlepart4) => new { e, singlepart4 }).Join(xsets[4],
                    e => e.singlepart4.row,
                    singlepart5 => singlepart5.row,
                    (e, singlepart5) => new { e, singlepart5 }).Join(xsets[5],
                    e => e.singlepart5.row,
                    singlepart6 => singlepart6.row,
                    (e, singlepart6) => new { e, singlepart6 });

                foreach (var simplepart in Join.Join(xsets[6],
                        e => e.singlepart6.row,
                        singlepart7 => singlepart7.row,
                        (e, singlepart7) => new { e, singlepart7 }).Join(xsets[7],
                        e => e.singlepart7.row,
                        singlepart8 => singlepart8.row,
                        (e, singlepart8) => new { e, singlepart8 }).Join(xsets[8],
                        e => e.singlepart8.row,
                        singlepart9 => singlepart9.row,
                        (e, singlepart9) => new { e, singlepart9 }).Join(xsets[9],
                        e => e.singlepart9.row,
                        singlepart10 => singlepart10.row,
                        (e, singlepart10) => new SimplePart {
                            row = e.e.e.e.e.e.e.e.singlepart1.row,
                            isPositive1 = e.e.e.e.e.e.e.e.singlepart1.isPositive,
                            isPositive2 = e.e.e.e.e.e.e.e.singlepart2.isPositive,
                            isPositive3 = e.e.e.e.e.e.e.singlepart3.isPositive,
                            isPositive4 = e.e.e.e.e.e.singlepart4.isPositive,
                            isPositive5 = e.e.e.e.e.singlepart5.isPositive,
                            isPositive6 = e.e.e.e.singlepart6.isPositive,
                            isPositive7 = e.e.e.singlepart7.isPositive,
                            isPositive8 = e.e.singlepart8.isPositive,
                            isPositive9 = e.singlepart9.isPositive,
                            isPositive10 = singlepart10.isPositive
                        })
                    ) {
                    var answ = true;

                    if (!simplepart.isPositive1) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive2) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive3) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive4) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive5) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive6) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive7) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive8) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive9) {
                        answ = !answ;
                    }

                    if (!simplepart.isPositive10) {
                        answ = !answ;
                    }

                    var rv = new Tuple<int, bool, string>(simplepart.row, answ, null);
                    rvt.Add(rv);
                }
            }

            // The list holds combinations in the order the joins produce them, so the same row can
            // appear more than once.
            return rvt;
        }

        /// <summary>
        /// Gives the same matches and signs as match, returned as MatchPart objects. It requires
        /// sets between 1 and 10, since any larger number indexes past the ten-column arrays.
        /// </summary>
        public List<MatchPart> match2(DataRow datarow, int sets, int offset) {

            var xsets = new List<SinglePart>[sets];

            // As in match, numeric cells compare against the parsed bounds and all other cells
            // compare as text.
            for (var i = 0; i < sets; i++) {
                xsets[i] = singleparts[i][datarow[i + offset].ToString()].ToList();
                xsets[i].AddRange(singleparts[i]["SUM"].ToList());

                foreach (var part in rangeparts[i]) {
                    // The conditional operator folds match's two nested if blocks into one test,
                    // with the same inclusive bounds.
                    if (SolverenCore.IsNumeric(datarow[i + offset].GetType())
                        ? Convert.ToDouble(datarow[i + offset]) >= part.part1Numeric && Convert.ToDouble(datarow[i + offset]) <= part.part2Numeric
                        : string.Compare(datarow[i + offset].ToString(), part.part1, StringComparison.OrdinalIgnoreCase) >= 0 &&
                        string.Compare(datarow[i + offset].ToString(), part.part2, StringComparison.OrdinalIgnoreCase) <= 0) {
                        xsets[i].Add(new SinglePart { row = part.row, isPositive = part.isPositive });
                    }
                }
            }

            // From 6 dimensions up, the dimensions after the fifth are joined in turn before the
            // last one.
            if (sets == 1) {
                // With one column the entry's own sign is the result.
                return xsets[0].Select(sp => new MatchPart { Row = sp.row, Ispositive = sp.isPositive }).ToList();
            } else if (sets == 2) {
                // Mapping true to 1 and false to -1 makes the product 1 exactly when both signs
                // agree. For example, true and false give -1, which is a negative result.
                return xsets[0].Join(xsets[1],
                    singlepart1 => singlepart1.row,
                    singlepart2 => singlepart2.row,
                    (singlepart1, singlepart2) => new MatchPart {
                        Row = singlepart1.row,
                        Ispositive = ((singlepart1.isPositive ? 1 : -1) * (singlepart2.isPositive ? 1 : -1)) == 1
                    }).ToList();
            } else {
                // Each step collapses a pair into one SinglePart that carries the combined sign.
                // The chain therefore never nests, and later joins key directly on row.
                var Join = xsets[0].Join(xsets[1],
                    singlepart1 => singlepart1.row,
                    singlepart2 => singlepart2.row,
                    (singlepart1, singlepart2) => new SinglePart {
                        row = singlepart1.row,
                        isPositive = ((singlepart1.isPositive ? 1 : -1) * (singlepart2.isPositive ? 1 : -1)) == 1
                    });

                // With three columns, the pair result is joined once more and materialized as
                // MatchPart.
                if (sets == 3) {
                    return Join.Join(xsets[2],
                        singlepart1 => singlepart1.row,
                        singlepart2 => singlepart2.row,
                        (singlepart1, singlepart2) => new MatchPart {
                            Row = singlepart1.row,
                            Ispositive = ((singlepart1.isPositive ? 1 : -1) * (singlepart2.isPositive ? 1 : -1)) == 1
                        }).ToList();
                }

                // From four columns up, the third column is folded into the running result,
                // keeping its combined sign.
                Join = Join.Join(xsets[2],
                    singlepart1 => singlepart1.row,
                    singlepart2 => singlepart2.row,
                    (singlepart1, singlepart2) => new SinglePart {
                        row = singlepart1.row,
                        isPositive = ((singlepart1.isPositive ? 1 : -1) * (singlepart2.isPositive ? 1 : -1)) == 1
                    }
                );

                // With four columns, the fourth list gives the final MatchPart results.
                if (sets == 4) {
                    return Join.Join(xsets[3],
                        singlepart1 => singlepart1.row,
                        singlepart2 => singlepart2.row,
                        (singlepart1, singlepart2) => new MatchPart {
                            Row = singlepart1.row,
                            Ispositive = ((singlepart1.isPositive ? 1 : -1) * (singlepart2.isPositive ? 1 : -1)) == 1
                        }).ToList();
                }

                // From five columns up, the fourth column is folded in too.
                Join = Join.Join(xsets[3],
                    singlepart1 => singlepart1.row,
                    singlepart2 => singlepart2.row,
                    (singlepart1, singlepart2) => new SinglePart {
                        row = singlepart1.row,
                        isPositive = ((singlepart1.isPositive ? 1 : -1) * (singlepart2.isPositive ? 1 : -1)) == 1
                    }
                );

                // With five columns, the fifth list is the last join.
                if (sets == 5) {
                    return Join.Join(xsets[4],
                        singlepart1 => singlepart1.row,
                        singlepart2 => singlepart2.row,
                        (singlepart1, singlepart2) => new MatchPart {
                            Row = singlepart1.row,
                            Ispositive = ((singlepart1.isPositive ? 1 : -1) * (singlepart2.isPositive ? 1 : -1)) == 1
                        }).ToList();
                }

                // Folds the remaining middle columns. For sets of 7, i takes the values 4 and 5,
                // and xsets[6] then goes to the final join below. For sets of 6, only i = 4 runs.
                for (var i = 4; i < sets - 1; i++) {
                    Join = Join.Join(xsets[i],
                        singlepart1 => singlepart1.row,
                        singlepart2 => singlepart2.row,
                        (singlepart1, singlepart2) => new SinglePart {
                            row = singlepart1.row,
                            isPositive = ((singlepart1.isPositive ? 1 : -1) * (singlepart2.isPositive ? 1 : -1)) == 1
                        }
                    );
                }

                // Only here does ToList enumerate the whole deferred chain, running every join
                // once.
                return Join.Join(xsets[sets - 1],
                    singlepart1 => singlepart1.row,
                    singlepart2 => singlepart2.row,
                    (singlepart1, singlepart2) => new MatchPart {
                        Row = singlepart1.row,
                        Ispositive = ((singlepart1.isPositive ? 1 : -1) * (singlepart2.isPositive ? 1 : -1)) == 1
                    }).ToList();
            }
        }

        /// <summary>
        /// Builds exact-text criteria from the raw cell text. It adds no intervals and sets no
        /// sign, so each entry keeps whatever sign SinglePart starts with.
        /// </summary>
        public void Setup(bool orientation, object[,] matchArea, bool ignoreMinus, bool ignoreRangeChars) {
            // When orientation is true, the first array dimension holds criteria rows and the
            // second holds columns; when it is false, the roles swap.
            var iRows = orientation ? matchArea.GetLength(0) : matchArea.GetLength(1);
            // The area may span at most ten criteria columns, the size of lp and of the shared
            // arrays.
            var iCols = orientation ? matchArea.GetLength(1) : matchArea.GetLength(0);
            // Temporary per-column lists that are turned into lookups once every cell has been
            // read.
            var lp = new List<SinglePart>[10];

            for (var i = 0; i < 10; i++) {
                lp[i] = new List<SinglePart>();
                // Resetting the interval lists means a repeated Setup replaces earlier criteria
                // instead of adding to them.
                rangeparts[i] = new List<RangePart>();
            }

            for (var iR = 0; iR < iRows; iR++) {
                for (var iC = 0; iC < iCols; iC++) {
                    // The +1 on both indexes means the array must start at index 1 in both
                    // dimensions. A null cell adds no entry, so that criteria row can never
                    // survive the join for this column.
                    if (matchArea[(orientation ? iR : iC) + 1, (orientation ? iC : iR) + 1] == null) {
                        continue;
                    }

                    var strings = new[] { "+", "" };

                    strings[1] = matchArea[(orientation ? iR : iC) + 1, (orientation ? iC : iR) + 1].ToString();

                    var p = new SinglePart {
                        part = strings[1],
                        row = iR,
                        col = iC
                    };
                    // The entry is filed under its column, and its row is the criteria row index
                    // that the results report.
                    lp[iC].Add(p);
                }
            }

            // All ten lookups are rebuilt, including those for empty columns, so a column with no
            // entries gives an empty lookup rather than null.
            for (var iC = 0; iC < 10; iC++) {
                singleparts[iC] = lp[iC].ToLookup(p => p.part);
            }
        }

        /// <summary>
        /// Builds both exact and interval criteria, where each cell may hold several sign and value
        /// pairs.
        /// </summary>
        public void Setup(bool orientation, object[,] matchArea, bool ignoreMinus) {
            var iRows = orientation ? matchArea.GetLength(0) : matchArea.GetLength(1);
            var iCols = orientation ? matchArea.GetLength(1) : matchArea.GetLength(0);
            var lp = new List<SinglePart>[10];

            for (var i = 0; i < 10; i++) {
                lp[i] = new List<SinglePart>();
                rangeparts[i] = new List<RangePart>();
            }

            for (var iR = 0; iR < iRows; iR++) {
                for (var iC = 0; iC < iCols; iC++) {
                    // A null first cell ends the inner loop, so that whole criteria row gets no
                    // entries. Null cells further along the row become empty text and are still
                    // split.
                    if (matchArea[(orientation ? iR : iC) + 1, (orientation ? iC : iR) + 1] == null &&
                        iC <= 0) {
                        break;
                    }

                    // The split result is read as pairs: even positions hold a sign and odd
                    // positions hold the value. ignoreMinus is passed on to the split.
                    var strings = SolverenCore.SplitString(matchArea[(orientation ? iR : iC) + 1, (orientation ? iC : iR) + 1]?.ToString().Trim() ?? "", ignoreMinus);
                    var SplitCount = strings.Count();

                    // Integer division drops an unpaired last element. For example, 5 strings give
                    // 2 pairs and the fifth is never read.
                    for (var s = 0; s < SplitCount / 2; s++) {
                        // When SplitInterval yields a string array, the value is an interval with
                        // its two bounds at positions 0 and 1; otherwise it is exact text.
                        if (SolverenCore.SplitInterval(strings[s * 2 + 1]) is string[] intervalv) {
                            var r = new RangePart();

                            // Only a sign of "-" makes the entry negative; any other sign text
                            // leaves the default.
                            if (strings[s * 2] == "-") {
                                r.isPositive = false;
                            }

                            r.row = iR;
                            r.part1 = intervalv[0];
                            r.part2 = intervalv[1];
                            // The parse results are ignored. A bound that does not parse leaves 0,
                            // so bounds "A" to "C" become 0 to 0 numerically, and a numeric cell
                            // of 0 then fits.
                            double.TryParse(r.part1, out r.part1Numeric);
                            double.TryParse(r.part2, out r.part2Numeric);
                            // Interval entries are stored per column but are not placed in the
                            // text lookup.
                            rangeparts[iC].Add(r);
                        } else {
                            var p = new SinglePart();

                            if (strings[s * 2] == "-") {
                                p.isPositive = false;
                            }

                            // The value text becomes the lookup key, so it must match the cell's
                            // ToString exactly, case included.
                            p.part = strings[s * 2 + 1];
                            p.row = iR;
                            p.col = iC;
                            lp[iC].Add(p);
                        }
                    }
                }
            }

            // The lookups are built only after every cell has been read, so each key groups all of
            // that column's entries with the same text.
            for (var iC = 0; iC < 10; iC++) {
                singleparts[iC] = lp[iC].ToLookup(p => p.part);
            }
        }
    }
}
