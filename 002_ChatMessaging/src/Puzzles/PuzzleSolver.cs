/*
 * Solves and checks a proof-of-work puzzle. A nonce is accepted when the SHA-256 hash of the
 * challenge, a colon and the nonce begins with Difficulty zero bits. FindSolutionAsync runs on a
 * pool thread and counts nonces upward from zero, calling the static Verify on each one. Every
 * ProgressInterval tries it checks for cancellation and reports progress.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Chat.Puzzles
{
    public class PuzzleSolver
    {
        /// <summary>
        /// Cancellation and progress are only looked at on multiples of this, so a cancel takes
        /// effect within 4096 tries.
        /// </summary>
        private const int ProgressInterval = 4096;

        public Task<Solution> FindSolutionAsync(Puzzle puzzle, IProgress<double> progress, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                // On average 2^Difficulty tries are needed; progress follows that estimate.
                var expected = Math.Pow(2, puzzle.Difficulty);
                for (long nonce = 0; ; nonce++)
                {
                    var solution = new Solution { Challenge = puzzle.Challenge, Nonce = nonce };
                    if (Verify(puzzle, solution))
                    {
                        progress?.Report(1);
                        return solution;
                    }

                    if (nonce % ProgressInterval == 0)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // Progress is capped at 0.99 until a solution is found. With Difficulty
                        // 12, expected is 4096, so at nonce 8192 the ratio would be 2 but 0.99 is
                        // reported.
                        progress?.Report(Math.Min(nonce / expected, 0.99));
                    }
                }
            }, cancellationToken);
        }

        public static bool Verify(Puzzle puzzle, Solution solution)
        {
            if (solution == null || solution.Challenge != puzzle.Challenge)
            {
                return false;
            }

            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(solution.Challenge + ":" + solution.Nonce));
            for (var bit = 0; bit < puzzle.Difficulty; bit++)
            {
                // Bits are read most significant first. For example, bit 9 tests hash[1] & 0x40.
                if ((hash[bit / 8] & (0x80 >> (bit % 8))) != 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
