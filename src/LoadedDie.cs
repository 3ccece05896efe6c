using System;

namespace MotorSkill
{
    /// <summary>
    /// A die with one integer weight per face. NextValue returns a face index, each face with
    /// probability weight / sum of weights, so a face of weight 0 never comes up. E.g. weights
    /// 20, 40, 20, 10, 10 give face 1 four times in ten.
    /// </summary>
    class LoadedDie
    {
        private int[] weights;
        private int weightsSum = 0;
        private Random random = new Random();

        public LoadedDie(int[] weights)
        {
            this.weights = (int[])weights.Clone(); // The weights given at construction, whatever changes later
            foreach (int weight in this.weights)
            {
                weightsSum += weight;
            }
        }

        public int NextValue()
        {
            int roll = random.Next(weightsSum);
            int face = 0;
            while (roll >= weights[face])
            {
                roll -= weights[face];
                face++;
            }
            return face;
        }
    }
}
