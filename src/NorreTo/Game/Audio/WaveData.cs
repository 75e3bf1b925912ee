using System;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework.Audio;

namespace NorreTo.Game.Audio
{
	/// <summary>
	/// The samples of a 16-bit PCM RIFF WAVE file.
	/// </summary>
	public sealed class WaveData
	{
		private WaveData(byte[] samples, int sampleRate, AudioChannels channels)
		{
			Samples = samples;
			SampleRate = sampleRate;
			Channels = channels;
		}

		/// <summary>
		/// Gets the interleaved 16-bit samples.
		/// </summary>
		public byte[] Samples { get; }

		/// <summary>
		/// Gets the number of samples a second in each channel.
		/// </summary>
		public int SampleRate { get; }

		/// <summary>
		/// Gets the number of channels.
		/// </summary>
		public AudioChannels Channels { get; }

		/// <summary>
		/// Reads a WAVE file.
		/// </summary>
		/// <exception cref="InvalidDataException">The stream is not a 16-bit PCM WAVE file.</exception>
		public static WaveData Read(Stream stream)
		{
			using (var reader = new BinaryReader(stream, Encoding.ASCII, leaveOpen: true))
			{
				if (ReadTag(reader) != "RIFF" || reader.ReadInt32() < 4 || ReadTag(reader) != "WAVE")
				{
					throw new InvalidDataException("Not a WAVE file.");
				}

				int channels = 0, sampleRate = 0, bitsPerSample = 0;
				while (true)
				{
					var tag = ReadTag(reader);
					var size = reader.ReadInt32();
					if (tag == "fmt ")
					{
						var format = reader.ReadInt16();
						channels = reader.ReadInt16();
						sampleRate = reader.ReadInt32();
						reader.ReadBytes(6);
						bitsPerSample = reader.ReadInt16();
						reader.ReadBytes(size - 16 + (size & 1));
						if (format != 1 || bitsPerSample != 16 || channels < 1 || channels > 2)
						{
							throw new InvalidDataException("Only 16-bit PCM WAVE files with one or two channels are read.");
						}
					}
					else if (tag == "data" && channels != 0)
					{
						return new WaveData(reader.ReadBytes(size), sampleRate, (AudioChannels)channels);
					}
					else
					{
						reader.ReadBytes(size + (size & 1));
					}
				}
			}
		}

		/// <summary>
		/// Returns the samples from <paramref name="offset"/> on; when <paramref name="wrap"/> is
		/// <c>true</c> the samples before it follow, so a loop goes on seamlessly.
		/// </summary>
		public byte[] GetSamplesFrom(TimeSpan offset, bool wrap)
		{
			var blockAlign = 2 * (int)Channels;
			var start = (int)Math.Min((long)(offset.TotalSeconds * SampleRate) * blockAlign, Samples.Length - blockAlign);
			var result = new byte[wrap ? Samples.Length : Samples.Length - start];
			Array.Copy(Samples, start, result, 0, Samples.Length - start);
			if (wrap)
			{
				Array.Copy(Samples, 0, result, Samples.Length - start, start);
			}

			return result;
		}

		private static string ReadTag(BinaryReader reader)
		{
			return Encoding.ASCII.GetString(reader.ReadBytes(4));
		}
	}
}
