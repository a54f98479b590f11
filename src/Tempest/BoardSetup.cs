/*
 * Builds the starting positions of chess pieces for each game type as flat lists of Piece values,
 * each holding an ID, a type, an owning player number and X/Y coordinates. GetSetup is the only
 * public method: it maps the game type to one of three private builders. Each builder allocates a
 * new list, fills it with fixed placements and returns it, and the class holds no static fields,
 * so nothing is shared between calls. The two-player arrangement yields 32 pieces, while the
 * four-way and bughouse arrangements each yield 64 pieces for players 0 to 3 with IDs 0 to 63.
 */
using System.Collections.Generic;

using Tempest.Messages;

namespace Tempest {
    /// <summary>
    /// Declared abstract but holding only static members and a nested struct, so it cannot be
    /// created with new and is used through the type name.
    /// </summary>
    public abstract class BoardSetup {
        #region Pieces

        /// <summary>
        /// Contains the remembered placement of a piece.
        /// </summary>
        public struct Piece {
            /// <summary>
            /// Because Piece is a struct, a value read from a returned list is a copy, and moving a
            /// piece means writing a whole new Piece back at its index. Within one list every
            /// builder gives out each ID once, but list index and PieceId differ because pawns are
            /// added interleaved, so lookups must go by PieceId.
            /// </summary>
            public int PieceId { get; set; }
            public PieceType PieceType { get; set; }
            /// <summary>
            /// Player numbers run 0 to 1 in the classic arrangement and 0 to 3 in the four-way and
            /// bughouse arrangements.
            /// </summary>
            public int Player { get; set; }
            /// <summary>
            /// Coordinates are zero-based. Their range depends on the arrangement: 0 to 7 on both
            /// axes for the classic one, 0 to 11 on both axes for four-way, and X 0 to 15 with Y 0
            /// to 7 for bughouse.
            /// </summary>
            public int X { get; set; }
            public int Y { get; set; }
        }

        #endregion
        #region GetSetup

        /// <summary>
        /// Both four-player modes share the four-way arrangement, and the three two-player modes share
        /// the classic arrangement. Any other value gets an empty list rather than an exception, so callers
        /// must handle a board with no pieces. Every call builds a fresh list, so a caller may
        /// change it without affecting later calls.
        /// </summary>
        public static List<Piece> GetSetup(GameType gameType) {
            // Stacked case labels share one return, so Standard, StandardFourWay and Crazyhouse
            // all receive identical 32-piece lists. This mapping alone decides which arrangement a
            // mode starts from.
            switch (gameType) {
                case GameType.Standard:
                case GameType.StandardFourWay:
                case GameType.Crazyhouse:
                    return GetStandardSetup();
                case GameType.FourPlayerStandard:
                case GameType.FourPlayerCrazyhouse:
                    return GetFourWaySetup();
                case GameType.Bughouse:
                    return GetBughouseSetup();
                default:
                    // Also reached by any integer cast to GameType that matches none of the listed
                    // cases, since the switch has no other guard.
                    return new List<Piece>();
            }
        }
        /// <summary>
        /// Gets the standard chess setup.
        /// </summary>
        /// <returns>The standard chess setup (0, 0)-(7, 7).</returns>
        private static List<Piece> GetStandardSetup() {
            // Player 0 fills rows 0 and 1 and player 1 fills rows 7 and 6, leaving rows 2 to 5
            // empty at the start.
            var pieceList = new List<BoardSetup.Piece>();
            // One pass places a pawn for both players, so the list alternates between them: index
            // 0 holds ID 0, index 1 holds ID 8, index 2 holds ID 1. For i = 3, the second add
            // yields ID 11 at (3, 6).
            for (int i = 0; i < 8; i++) {
                pieceList.Add(new BoardSetup.Piece {
                    PieceId = i,
                    PieceType = PieceType.Pawn,
                    Player = 0,
                    X = i,
                    Y = 1
                });
                pieceList.Add(new BoardSetup.Piece {
                    PieceId = i + 8,
                    PieceType = PieceType.Pawn,
                    Player = 1,
                    X = i,
                    Y = 6
                });
            }
            // Back-rank IDs continue after the sixteen pawns. Player 0 gets IDs 16 to 23 on row 0,
            // X 0 to 7, in the order rook, knight, bishop, queen, king, bishop, knight, rook.
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 16,
                PieceType = PieceType.Rook,
                Player = 0,
                X = 0,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 17,
                PieceType = PieceType.Knight,
                Player = 0,
                X = 1,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 18,
                PieceType = PieceType.Bishop,
                Player = 0,
                X = 2,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 19,
                PieceType = PieceType.Queen,
                Player = 0,
                X = 3,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 20,
                PieceType = PieceType.King,
                Player = 0,
                X = 4,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 21,
                PieceType = PieceType.Bishop,
                Player = 0,
                X = 5,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 22,
                PieceType = PieceType.Knight,
                Player = 0,
                X = 6,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 23,
                PieceType = PieceType.Rook,
                Player = 0,
                X = 7,
                Y = 0
            });
            // Player 1 repeats player 0's order on row 7 with IDs 24 to 31, so both queens stand
            // at X 3 and both kings at X 4.
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 24,
                PieceType = PieceType.Rook,
                Player = 1,
                X = 0,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 25,
                PieceType = PieceType.Knight,
                Player = 1,
                X = 1,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 26,
                PieceType = PieceType.Bishop,
                Player = 1,
                X = 2,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 27,
                PieceType = PieceType.Queen,
                Player = 1,
                X = 3,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 28,
                PieceType = PieceType.King,
                Player = 1,
                X = 4,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 29,
                PieceType = PieceType.Bishop,
                Player = 1,
                X = 5,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 30,
                PieceType = PieceType.Knight,
                Player = 1,
                X = 6,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 31,
                PieceType = PieceType.Rook,
                Player = 1,
                X = 7,
                Y = 7
            });
            // Holds 32 pieces, with every square of rows 0, 1, 6 and 7 filled exactly once.
            return pieceList;
        }
        /// <summary>
        /// Gets the standard four-way setup.
        /// </summary>
        /// <returns>The standard 12x12 four-way setup.</returns>
        private static List<Piece> GetFourWaySetup() {
            // Each eight-wide army is offset by 2 from the board edges, so the four 2x2 corner
            // blocks (both X and Y in 0 to 1 or 10 to 11) hold no pieces, and each army lines one
            // side of the grid.
            var pieceList = new List<BoardSetup.Piece>();
            // Each pass places one pawn for all four players. Players 0 and 1 go along rows 1 and
            // 10 at X = 2 + i, and players 2 and 3 go down X 1 and X 10 at Y = 2 + i. For i = 0,
            // this gives IDs 0, 8, 16 and 24 at (2,1), (2,10), (1,2) and (10,2).
            for (int i = 0; i < 8; i++) {
                pieceList.Add(new BoardSetup.Piece {
                    PieceId = i,
                    PieceType = PieceType.Pawn,
                    Player = 0,
                    X = 2 + i,
                    Y = 1
                });
                pieceList.Add(new BoardSetup.Piece {
                    PieceId = i + 8,
                    PieceType = PieceType.Pawn,
                    Player = 1,
                    X = 2 + i,
                    Y = 10
                });
                // Players 2 and 3 swap the roles of X and Y, so their pawns form a line one step
                // inward from their back ranks at X 0 and X 11.
                pieceList.Add(new BoardSetup.Piece {
                    PieceId = i + 16,
                    PieceType = PieceType.Pawn,
                    Player = 2,
                    X = 1,
                    Y = 2 + i
                });
                pieceList.Add(new BoardSetup.Piece {
                    PieceId = i + 24,
                    PieceType = PieceType.Pawn,
                    Player = 3,
                    X = 10,
                    Y = 2 + i
                });
            }
            // Back ranks take IDs 32 to 63 in blocks of eight per player, each running from
            // coordinate 2 to 9 along its side, with rooks at both ends.
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 32,
                PieceType = PieceType.Rook,
                Player = 0,
                X = 2,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 33,
                PieceType = PieceType.Knight,
                Player = 0,
                X = 3,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 34,
                PieceType = PieceType.Bishop,
                Player = 0,
                X = 4,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 35,
                PieceType = PieceType.Queen,
                Player = 0,
                X = 5,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 36,
                PieceType = PieceType.King,
                Player = 0,
                X = 6,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 37,
                PieceType = PieceType.Bishop,
                Player = 0,
                X = 7,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 38,
                PieceType = PieceType.Knight,
                Player = 0,
                X = 8,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 39,
                PieceType = PieceType.Rook,
                Player = 0,
                X = 9,
                Y = 0
            });
            // On row 11, player 1 puts the king at X 5 and the queen at X 6. This reverses player
            // 0's order (queen at X 5, king at X 6), so the two kings do not share an X value.
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 40,
                PieceType = PieceType.Rook,
                Player = 1,
                X = 2,
                Y = 11
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 41,
                PieceType = PieceType.Knight,
                Player = 1,
                X = 3,
                Y = 11
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 42,
                PieceType = PieceType.Bishop,
                Player = 1,
                X = 4,
                Y = 11
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 43,
                PieceType = PieceType.King,
                Player = 1,
                X = 5,
                Y = 11
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 44,
                PieceType = PieceType.Queen,
                Player = 1,
                X = 6,
                Y = 11
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 45,
                PieceType = PieceType.Bishop,
                Player = 1,
                X = 7,
                Y = 11
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 46,
                PieceType = PieceType.Knight,
                Player = 1,
                X = 8,
                Y = 11
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 47,
                PieceType = PieceType.Rook,
                Player = 1,
                X = 9,
                Y = 11
            });
            // Player 2 runs along X 0 from Y 2 to 9 with the queen at Y 5 and the king at Y 6, the
            // same order player 0 uses, turned onto the Y axis.
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 48,
                PieceType = PieceType.Rook,
                Player = 2,
                X = 0,
                Y = 2
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 49,
                PieceType = PieceType.Knight,
                Player = 2,
                X = 0,
                Y = 3
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 50,
                PieceType = PieceType.Bishop,
                Player = 2,
                X = 0,
                Y = 4
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 51,
                PieceType = PieceType.Queen,
                Player = 2,
                X = 0,
                Y = 5
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 52,
                PieceType = PieceType.King,
                Player = 2,
                X = 0,
                Y = 6
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 53,
                PieceType = PieceType.Bishop,
                Player = 2,
                X = 0,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 54,
                PieceType = PieceType.Knight,
                Player = 2,
                X = 0,
                Y = 8
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 55,
                PieceType = PieceType.Rook,
                Player = 2,
                X = 0,
                Y = 9
            });
            // Player 3 on X 11 uses the reversed order, like player 1: king at Y 5, queen at Y 6.
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 56,
                PieceType = PieceType.Rook,
                Player = 3,
                X = 11,
                Y = 2
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 57,
                PieceType = PieceType.Knight,
                Player = 3,
                X = 11,
                Y = 3
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 58,
                PieceType = PieceType.Bishop,
                Player = 3,
                X = 11,
                Y = 4
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 59,
                PieceType = PieceType.King,
                Player = 3,
                X = 11,
                Y = 5
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 60,
                PieceType = PieceType.Queen,
                Player = 3,
                X = 11,
                Y = 6
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 61,
                PieceType = PieceType.Bishop,
                Player = 3,
                X = 11,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 62,
                PieceType = PieceType.Knight,
                Player = 3,
                X = 11,
                Y = 8
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 63,
                PieceType = PieceType.Rook,
                Player = 3,
                X = 11,
                Y = 9
            });
            // Holds 64 pieces. List index equals PieceId only from index 32 on, because the loop
            // interleaves the four players' pawns.
            return pieceList;
        }
        /// <summary>
        /// Gets the standard bughouse setup.
        /// </summary>
        /// <returns>The standard bughouse setup.</returns>
        private static List<Piece> GetBughouseSetup() {
            // Places two classic-sized boards side by side along X. Players 0 and 1 use X 0 to 7,
            // players 2 and 3 use X 8 to 15, and all use rows 0 to 7, so player 0 shares row 0
            // with player 2 and player 1 shares row 7 with player 3.
            var pieceList = new List<BoardSetup.Piece>();
            // Each pass places four pawns, and players 2 and 3 use the classic rows 1 and 6
            // shifted right by 8. For i = 7, IDs 7, 15, 23 and 31 land at (7,1), (7,6), (15,1) and
            // (15,6).
            for (int i = 0; i < 8; i++) {
                pieceList.Add(new BoardSetup.Piece {
                    PieceId = i,
                    PieceType = PieceType.Pawn,
                    Player = 0,
                    X = i,
                    Y = 1
                });
                pieceList.Add(new BoardSetup.Piece {
                    PieceId = i + 8,
                    PieceType = PieceType.Pawn,
                    Player = 1,
                    X = i,
                    Y = 6
                });
                pieceList.Add(new BoardSetup.Piece {
                    PieceId = i + 16,
                    PieceType = PieceType.Pawn,
                    Player = 2,
                    X = i + 8,
                    Y = 1
                });
                pieceList.Add(new BoardSetup.Piece {
                    PieceId = i + 24,
                    PieceType = PieceType.Pawn,
                    Player = 3,
                    X = i + 8,
                    Y = 6
                });
            }
            // Player 0 (IDs 32 to 39) and player 1 (IDs 40 to 47) match the classic back ranks
            // square for square, with their IDs starting at 32 instead of 16.
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 32,
                PieceType = PieceType.Rook,
                Player = 0,
                X = 0,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 33,
                PieceType = PieceType.Knight,
                Player = 0,
                X = 1,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 34,
                PieceType = PieceType.Bishop,
                Player = 0,
                X = 2,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 35,
                PieceType = PieceType.Queen,
                Player = 0,
                X = 3,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 36,
                PieceType = PieceType.King,
                Player = 0,
                X = 4,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 37,
                PieceType = PieceType.Bishop,
                Player = 0,
                X = 5,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 38,
                PieceType = PieceType.Knight,
                Player = 0,
                X = 6,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 39,
                PieceType = PieceType.Rook,
                Player = 0,
                X = 7,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 40,
                PieceType = PieceType.Rook,
                Player = 1,
                X = 0,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 41,
                PieceType = PieceType.Knight,
                Player = 1,
                X = 1,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 42,
                PieceType = PieceType.Bishop,
                Player = 1,
                X = 2,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 43,
                PieceType = PieceType.Queen,
                Player = 1,
                X = 3,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 44,
                PieceType = PieceType.King,
                Player = 1,
                X = 4,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 45,
                PieceType = PieceType.Bishop,
                Player = 1,
                X = 5,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 46,
                PieceType = PieceType.Knight,
                Player = 1,
                X = 6,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 47,
                PieceType = PieceType.Rook,
                Player = 1,
                X = 7,
                Y = 7
            });
            // Player 2 has the king at X 11 and the queen at X 12, which are positions 3 and 4
            // after subtracting 8. This reverses the queen-then-king order used by players 0 and 1
            // on the left half.
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 48,
                PieceType = PieceType.Rook,
                Player = 2,
                X = 8,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 49,
                PieceType = PieceType.Knight,
                Player = 2,
                X = 9,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 50,
                PieceType = PieceType.Bishop,
                Player = 2,
                X = 10,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 51,
                PieceType = PieceType.King,
                Player = 2,
                X = 11,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 52,
                PieceType = PieceType.Queen,
                Player = 2,
                X = 12,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 53,
                PieceType = PieceType.Bishop,
                Player = 2,
                X = 13,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 54,
                PieceType = PieceType.Knight,
                Player = 2,
                X = 14,
                Y = 0
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 55,
                PieceType = PieceType.Rook,
                Player = 2,
                X = 15,
                Y = 0
            });
            // Player 3 follows player 2's king-then-queen order, on row 7 with IDs 56 to 63.
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 56,
                PieceType = PieceType.Rook,
                Player = 3,
                X = 8,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 57,
                PieceType = PieceType.Knight,
                Player = 3,
                X = 9,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 58,
                PieceType = PieceType.Bishop,
                Player = 3,
                X = 10,
                Y = 7
            });
            // This king takes ID 60 and the queen added after it takes ID 59, so list order and ID
            // order differ inside this block. Each ID from 56 to 63 is still used once.
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 60,
                PieceType = PieceType.King,
                Player = 3,
                X = 11,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 59,
                PieceType = PieceType.Queen,
                Player = 3,
                X = 12,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 61,
                PieceType = PieceType.Bishop,
                Player = 3,
                X = 13,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 62,
                PieceType = PieceType.Knight,
                Player = 3,
                X = 14,
                Y = 7
            });
            pieceList.Add(new BoardSetup.Piece {
                PieceId = 63,
                PieceType = PieceType.Rook,
                Player = 3,
                X = 15,
                Y = 7
            });
            // Holds 64 pieces, filling rows 0, 1, 6 and 7 across all sixteen X positions.
            return pieceList;
        }

        #endregion
    }
}
