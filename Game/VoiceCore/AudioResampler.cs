/*
 * Converts sample rates by nearest-neighbour picking, without filtering: each output slot copies
 * the source sample nearest its scaled position.
 */
namespace VoiceCore
{
    public class AudioResampler
    {
        public static float[] Resample(float[] source, int sourceRate, float[] destination, int destinationRate)
        {
            if (sourceRate == destinationRate)
            {
                return source;
            }

            float rate = (float)sourceRate / destinationRate;
            int step = 0;

            for (int i = 0; i < destination.Length; i++)
            {
                // Adding 0.5 before truncation rounds the position; 48000 to 16000 gives rate 3,
                // so indexes 0, 3, 6 are picked. Slots past the source end keep their old values.
                int sourceIndex = (int)(step++ * rate + 0.5f);

                if (sourceIndex > source.Length - 1)
                    break;

                destination[i] = source[sourceIndex];
            }

            return destination;
        }
    }
}
