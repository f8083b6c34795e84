/*
 * Saves and loads game state as zip archives in a saves folder, each holding universe.dat,
 * stats.dat and info.dat entries. To save, ThreadedSerializer serializes each entry on a
 * ThreadedJob and zips them through Package, and Save hands the bytes to SaveLoad.instance for
 * writing. To load, the bytes are read back and ThreadedDeserializer unzips them and rebuilds the
 * SaveInfo, the SaveData, or both. The static State property marks a save, delete or load in
 * progress. saveInfoLookup caches SaveInfo by save name so LoadSaveInfo can answer without
 * touching storage, and the listing methods turn file names into save names with nameRegex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Profiling;
using Debug = UnityEngine.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Valrovel.View
{
	public static class Saves
	{
		public enum EState { None, Saving, Loading }
		public static EState State { get; private set; }

		/// <summary>
		/// Job body for saving. The universe, stats and info entries are each serialized only when
		/// the matching field is still null. Any failure stores the exception, sets Failure and
		/// marks finished, and that flag keeps Package from running.
		/// </summary>
		public class ThreadedSerializer : ThreadedJob
		{
			public SaveData data;
			public SaveInfo info;

			/// <summary>
			/// Finished zip archive, assigned in the Package callback.
			/// </summary>
			public byte[] byteArray;

			public SaveLoad.Outcome outcome;

			public byte[] binaryData;
			public byte[] binaryUniverse;
			public byte[] binaryInfo;
			public byte[] binaryStats;

			public Exception exception;

			protected override void ThreadFunction()
			{
				if ( binaryUniverse == null )
				{
					try
					{
						binaryUniverse = BinarySerializer.SerializeRoot( data.universe );
					}
					catch ( Exception e )
					{
						exception = e;
						outcome = SaveLoad.Outcome.Failure;

						finished = true;
					}
				}

				if ( binaryStats == null )
				{
					try
					{
						// A null from GameStats.ToBinary is treated as a failure even though
						// nothing was thrown.
						binaryStats = GameStats.ToBinary();

						if ( binaryStats == null )
						{
							exception = new Exception("Failed to Serialise Stats");
							outcome = SaveLoad.Outcome.Failure;
							finished = true;
						}
					}
					catch ( Exception e )
					{
						exception = e;
						outcome = SaveLoad.Outcome.Failure;
						finished = true;
					}
				}

				if ( binaryInfo == null )
				{
					try
					{
						binaryInfo = BinarySerializer.SerializeRoot( info );
					}
					catch ( Exception e )
					{
						exception = e;
						outcome = SaveLoad.Outcome.Failure;
						finished = true;
					}
				}

				try
				{
					// finished is still false here only if all three entries were built. Package
					// returns its zip through the callback, where an empty array counts as
					// Failure.
					if ( !finished )
						Package( binaryData, binaryUniverse, binaryStats, binaryInfo, bytes =>
						{
							byteArray = bytes;

							outcome = bytes.Length != 0 ? SaveLoad.Outcome.Success : SaveLoad.Outcome.Failure;

							finished = true;
						} );
				}
				catch ( Exception e )
				{
					exception = e;
					outcome = SaveLoad.Outcome.Failure;

					finished = true;
				}

				Profiler.EndThreadProfiling();
			}
		}

		/// <summary>
		/// Job body for loading, which turns a zip byte array back into save objects. type chooses
		/// the entries to rebuild: info.dat for Info, universe.dat and stats.dat for Data, or all
		/// three for All.
		/// </summary>
		public class ThreadedDeserializer : ThreadedJob
		{
			public SaveData data;
			public SaveInfo info;

			public byte[] byteArray;

			public EType type = EType.All;
			public enum EType { All, Info, Data }

			public SaveLoad.Outcome outcome;

			public Exception exception = null;

			protected override void ThreadFunction()
			{
				try
				{
					var stopwatch = new Stopwatch();

					stopwatch.Start();

					string filter = null;

					// For Info, the entry name is passed to Compress.Unzip as its filter argument.
					// Otherwise the filter stays null.
					if ( type == EType.Info )
						filter = "info.dat";

					// Null or empty input fails without throwing and leaves info and data unset.
					if ( byteArray == null || byteArray.Length == 0 )
					{
						stopwatch.Stop();
						outcome = SaveLoad.Outcome.Failure;

						finished = true;

						return;
					}

					var binaryData = Compress.Unzip( byteArray, filter );

					if ( type == EType.All || type == EType.Info )
					{
						if ( binaryData.ContainsKey( "info.dat" ) )
							info = BinarySerializer.UnserializeRoot<SaveInfo>( binaryData["info.dat"] );
					}

					// A missing entry leaves the matching field null, yet the outcome is still
					// Success, so callers only learn of it through the fields.
					if ( type == EType.All || type == EType.Data )
					{
						data = new SaveData();

						if ( binaryData.ContainsKey( "universe.dat" ) )
							data.universe = BinarySerializer.UnserializeRoot<Universe>( binaryData["universe.dat"] );
						
						if ( binaryData.ContainsKey("stats.dat" ))
							data.gameStats = BinarySerializer.UnserializeRoot<GameStats>( binaryData["stats.dat"]);
					}

					stopwatch.Stop();

					outcome = SaveLoad.Outcome.Success;

					finished = true;
				}
				catch ( Exception e )
				{
					Debug.LogError( e );

					exception = e;
					outcome = SaveLoad.Outcome.Failure;

					finished = true;
				}
			}
		}

		/// <summary>
		/// Group 1 captures the text before .zip, so "slot1.zip" gives "slot1". The match is
		/// greedy, so "a.zip.zip" gives "a.zip".
		/// </summary>
		public static Regex nameRegex = new Regex( @"(.*)\.zip" );

		/// <summary>
		/// Keyed by save name. Entries are filled by Save, UpdateSaveInfo and LoadSaveInfo and are
		/// never removed here.
		/// </summary>
		public static Dictionary<string, SaveInfo> saveInfoLookup = new Dictionary<string, SaveInfo>();

		public static void NonThreadedSaveToZipBytes( Data data, Universe universe, SaveInfo info, Action<byte[]> onOutcome )
		{
			info.time = DateTime.UtcNow;

			var serializer = new ThreadedSerializer();

			serializer.outcome = SaveLoad.Outcome.Failure;
			serializer.data = new SaveData
			{
				universe = universe
			};

			serializer.info = info;

			if ( serializer.outcome == SaveLoad.Outcome.Success )
			{
				onOutcome.Invoke( serializer.byteArray );
			}
			else
			{
				if ( serializer.exception != null )
					Debug.LogException( serializer.exception );
			}
		}

		/// <summary>
		/// Stamps info.time with the current UTC time so the stored info records when the save was
		/// taken. The first lambda prepares the job with a fresh SaveData holding only the
		/// universe. The second receives the finished job, passes on the archive bytes on Success,
		/// or passes null when an exception was recorded.
		/// </summary>
		public static void ThreadedSaveToZipBytes( Data data, Universe universe, SaveInfo info, Action<byte[]> onOutcome )
		{
			info.time = DateTime.UtcNow;

			ThreadedJob.Run<ThreadedSerializer>(
				serializer =>
				{
					//Get rid of threading to check if issues are from threading or not
					if(ThreadedJob.Current != null)
						ThreadedJob.Current.finished = true;
					
					serializer.outcome = SaveLoad.Outcome.Failure;
					serializer.data = new SaveData
					{
						universe = universe
					};

					serializer.info = info;
				},
				serializer =>
				{
					if ( serializer.outcome == SaveLoad.Outcome.Success )
					{
						onOutcome.Invoke( serializer.byteArray );
					}
					else
					{
						if ( serializer.exception != null )
						{
							Debug.LogException( serializer.exception );
							onOutcome( null );
						}
					}
				}
			);
		}

		public static void NonThreadedZipBytesToSave(byte[] bytes, ThreadedDeserializer.EType type, Action<SaveInfo, SaveData> onOutcome)
		{
			var deserializer = new ThreadedDeserializer
			{
				byteArray = bytes,
				type = type
			};

			if ( deserializer.outcome == SaveLoad.Outcome.Success && deserializer.byteArray.Length != 0 )
			{
				onOutcome.Invoke( deserializer.info, deserializer.data );
			}
			else
			{
				Debug.LogError( "Could not load file" );
			}
		}

		/// <summary>
		/// Reports (info, data) on Success and (null, null) otherwise, so callers detect failure by
		/// checking for null.
		/// </summary>
		public static void ThreadedZipBytesToSave(byte[] bytes, ThreadedDeserializer.EType type, Action<SaveInfo, SaveData> onOutcome)
		{
			ThreadedJob.Run<ThreadedDeserializer>(
				deserializer =>
				{
					deserializer.byteArray = bytes;
					deserializer.type = type;
				},
				deserializer =>
				{
					if ( deserializer.outcome == SaveLoad.Outcome.Success )
					{
						onOutcome.Invoke( deserializer.info, deserializer.data );
					}
					else
					{
						onOutcome.Invoke( null, null );
						Debug.LogError( "Could not load file" );
					}
				}
			);
		}

		/// <summary>
		/// Zips the three entries by name, then unzips the result once so a broken archive throws
		/// here. Any exception is logged and null is passed to onOutcome instead of the zip.
		/// </summary>
		static void Package( byte[] dataB, byte[] universeB, byte[] statsB, byte[] infoB, Action<byte[]> onOutcome )
		{
			var files = new Dictionary<string, object>
			{
				{ "universe.dat", universeB },
				{"stats.dat", statsB},
				{ "info.dat", infoB }
			};

			byte[] zip = null;

			try
			{
				zip = Compress.Zip( files );
				Compress.Unzip( zip, null );
			}
			catch(Exception e)
			{
				Debug.LogException(e);
				zip = null;
			}

			onOutcome.Invoke( zip );
		}

		public static void Save(Simulation simulation, SaveInfo info, Action<SaveLoad.Outcome> OnOutcome)
		{
			Save(simulation.gamedata, simulation.universe, info, OnOutcome);
		}
		
		/// <summary>
		/// Writes to saves/{info.name}.zip. State stays Saving until the storage write completes,
		/// and the cache entry for the name is replaced only when that write succeeds.
		/// </summary>
		public static void Save( Data data, Universe universe, SaveInfo info, Action<SaveLoad.Outcome> OnOutcome )
		{
			State = EState.Saving;

			var path = $"saves/{info.name}.zip";

			var stopwatch = new Stopwatch();

			stopwatch.Start();

			ThreadedSaveToZipBytes( data, universe, info, bytes =>
			{
				// A null here comes from a serializer failure that recorded an exception, and
				// nothing is written.
				if ( bytes == null )
				{
					Debug.LogError( "Error serializing - null bytes!" );
					OnOutcome.Invoke( SaveLoad.Outcome.Failure );
					return;
				}

				SaveLoad.instance.SaveBytes( path, bytes, outcome =>
				{
					stopwatch.Stop();

					if ( outcome == SaveLoad.Outcome.Success )
						saveInfoLookup[info.name] = info;

					State = EState.None;

					OnOutcome.Invoke( outcome );
				} );
			} );
			
		}

		/// <summary>
		/// Rewrites only the info of an existing save. It reads the archive, replaces info.dat with
		/// the newly serialized info, then packages the universe and stats entries again with it
		/// and writes the result back to the same path.
		/// </summary>
		public static void UpdateSaveInfo( SaveInfo info, Action<SaveLoad.Outcome> OnOutcome)
		{
			var name = info.name;

			var path = $"saves/{name}.zip";

			SaveLoad.instance.LoadBytes( path, (loadOutcome, bytes) =>
			{
				if ( loadOutcome == SaveLoad.Outcome.Success )
				{
					var files = Compress.Unzip( bytes, null );

					var infoBytes = BinarySerializer.SerializeRoot( info );
					
					files["info.dat"] = infoBytes;

					// The cache takes the new info as soon as the read succeeds, before the
					// write's outcome is known.
					saveInfoLookup[name] = info;

					files.TryGetValue( "data.dat", out var dataBytes );
					files.TryGetValue( "universe.dat", out var universeBytes );
					files.TryGetValue("stats.dat", out var statsBytes);
					files.TryGetValue( "info.dat", out var infoByte );

					Package( dataBytes, universeBytes, statsBytes, infoByte, packagedBytes =>
					{
						// A null or empty package from a failed zip is reported as Failure and is
						// not written.
						if ( packagedBytes != null && packagedBytes.Length != 0 )
							SaveLoad.instance.SaveBytes( path, packagedBytes, saveOutcome => OnOutcome.Invoke( saveOutcome ) );
						else
							OnOutcome.Invoke( SaveLoad.Outcome.Failure );
					} );
				}
				else
				{
					OnOutcome.Invoke( SaveLoad.Outcome.Failure );
				}
			} );
		}

		public static void Delete( SaveInfo info, Action<SaveLoad.Outcome> OnOutcome )
		{
			Delete(info.name, OnOutcome);
		}

		/// <summary>
		/// Removes saves/{name}.zip and marks State as Saving until storage reports back. The cache
		/// is left unchanged.
		/// </summary>
		public static void Delete( string name, Action<SaveLoad.Outcome> OnOutcome )
		{
			State = EState.Saving;

			var path = $"saves/{name}.zip";

			SaveLoad.instance.Delete( path, outcome =>
			{
				State = EState.None;

				OnOutcome.Invoke( outcome );
			} );
		}

		/// <summary>
		/// Reads saves/{info.name}.zip and rebuilds only the Data part, so the SaveInfo inside the
		/// archive is not read. Each branch sets State back to None before calling OnOutcome.
		/// </summary>
		public static void Load( SaveInfo info, Action<SaveLoad.Outcome, SaveData> OnOutcome )
		{
			State = EState.Loading;

			var path = $"saves/{info.name}.zip";

			Debug.Log("LOADING: " + path);

			var stopwatch = new Stopwatch();

			stopwatch.Start();

			SaveLoad.instance.LoadBytes( path, ( outcome, bytes ) =>
			{
				if ( outcome == SaveLoad.Outcome.Success )
				{
					try
					{
						ThreadedZipBytesToSave( bytes, ThreadedDeserializer.EType.Data, ( saveInfo, saveData ) =>
						{
							State = EState.None;

							if ( saveData != null )
							{
								OnOutcome.Invoke( SaveLoad.Outcome.Success, saveData );
								
								stopwatch.Stop();
							}
							else
								OnOutcome.Invoke( SaveLoad.Outcome.Failure, null );
						} );
					}
					catch(Exception e)
					{
						Debug.LogError(e);

						State = EState.None;
						OnOutcome.Invoke(SaveLoad.Outcome.Failure, null);
					}
				}
				else
				{
					State = EState.None;
					OnOutcome.Invoke( outcome, null );
				}
			} );
		}

		/// <summary>
		/// Pairs the outcome and info of one LoadSaveInfo answer so GetAllSaveInfos can collect
		/// them all and keep only the successes.
		/// </summary>
		private struct SaveInfoReturn
		{
			public SaveLoad.Outcome outcome;
			public SaveInfo info;
		}

		/// <summary>
		/// On a cache hit, the callback runs before this method returns. Otherwise it reads the
		/// archive, deserializes only info.dat, overwrites the info's name with the requested name,
		/// and caches the result.
		/// </summary>
		public static void LoadSaveInfo( string name, Action<SaveLoad.Outcome, SaveInfo> OnOutcome )
		{
			if ( saveInfoLookup.TryGetValue( name, out var info ) )
			{
				OnOutcome.Invoke(SaveLoad.Outcome.Success, info);
				return;
			}

			var path = $"saves/{name}.zip";

			SaveLoad.instance.LoadBytes( path, ( outcome, bytes ) =>
			{
				if ( outcome == SaveLoad.Outcome.Success )
				{
					try
					{
						ThreadedZipBytesToSave( bytes, ThreadedDeserializer.EType.Info, ( saveInfo, saveData ) =>
						{
							State = EState.None;

							if ( saveInfo != null )
							{
								info = saveInfo;
								info.name = name;
								saveInfoLookup[name] = info;
								OnOutcome.Invoke( SaveLoad.Outcome.Success, info );
							}
							else
								OnOutcome.Invoke( SaveLoad.Outcome.Failure, null );
						} );
					}
					catch(Exception)
					{
						OnOutcome.Invoke(SaveLoad.Outcome.Failure, null);
					}
				}
				else
				{
					OnOutcome.Invoke( SaveLoad.Outcome.Failure, null );
				}
			} );
		}

		/// <summary>
		/// Answers true if the saves folder lists any file, zip or not. On a listing failure the
		/// callback is never called.
		/// </summary>
		public static void HasSaveInfo(Action<bool> hasSaveInfo)
		{
			SaveLoad.instance.GetFolderContents( "saves", ( outcome, files, dirs ) =>
			{
				if ( outcome == SaveLoad.Outcome.Failure )
					return;

				hasSaveInfo?.Invoke(files.Length != 0);
			} );
		}

		public static void GetNewestSave(Action<SaveInfo> saveInfo)
		{
			SaveLoad.instance.GetFolderContents( "saves", ( outcome, files, dirs ) =>
			 {
				if ( outcome == SaveLoad.Outcome.Failure )
					return;

					// The folder listing comes newest first, so the first zip is the latest save.
					var file = files.FirstOrDefault(x => x.Contains(".zip"));

					if(string.IsNullOrEmpty(file))
						return;

				if ( saveInfo != null )
				{
						var match = nameRegex.Match(file);

						if(match.Success)
						{
							// For example, "autosave.zip" gives the save name "autosave".
							string name = match.Groups[1].Value;
							Debug.Log("LOADING: " + name);

							LoadSaveInfo(name, (loadOutcome, info) => 
							{
								if(loadOutcome == SaveLoad.Outcome.Success)
									saveInfo.Invoke(info);
							});
						}
				}
			} );
		}

		/// <summary>
		/// Calls OnSaveInfoFound once for each save whose info loads, in the order the loads
		/// finish. filter receives the save name and can skip a save. State returns to None as soon
		/// as the listing arrives, before any info is loaded.
		/// </summary>
		public static void GetSaveInfos( Action<SaveInfo> OnSaveInfoFound, Func<string, bool> filter )
		{
			State = EState.Loading;

			SaveLoad.instance.GetFolderContents( "saves", ( SaveLoad.Outcome listingOutcome, string[] files, string[] dirs ) =>
			{
				State = EState.None;

				if ( listingOutcome == SaveLoad.Outcome.Failure ) return;

				for ( int i = 0; i < files.Length; i++ )
				{
					var file = files[i];

					var match = nameRegex.Match( file );

					if ( match.Success )
					{
						var name = match.Groups[1].Value;

						if ( filter != null && !filter( name ) )
							continue;

						LoadSaveInfo( name, ( outcome, info ) =>
						{
							if ( outcome == SaveLoad.Outcome.Success )
								OnSaveInfoFound.Invoke( info );
						} );
					}
				}
			} );
		}

		/// <summary>
		/// Coroutine that polls a local outcome, starting at Pending, until the folder listing
		/// arrives. It then requests the info of each matching file and waits for one answer per
		/// match. For example, with a.zip, b.zip and notes.txt, expectedInfoReturns ends at 2, and
		/// the callback gets only the infos that loaded successfully.
		/// </summary>
		public static IEnumerator GetAllSaveInfos( Action<SaveInfo[]> callback )
		{
			var outcome = SaveLoad.Outcome.Pending;

			string[] files = null;
			string[] dirs = null;

			SaveLoad.instance.GetFolderContents( "saves", ( o, f, d ) =>
			{
				outcome = o;
				files = f;
				dirs = d;
			} );

			while ( outcome == SaveLoad.Outcome.Pending )
				yield return null;

			if ( outcome == SaveLoad.Outcome.Failure )
			{
				Debug.LogError( "Error retrieving save infos" );
				// Callers always get an array, here an empty one, rather than null.
				callback( new SaveInfo[ 0 ] );

				yield break;
			}

			yield return null;

			var expectedInfoReturns = files.Length;
			var saveInfoReturns = new List<SaveInfoReturn>();

			foreach ( var file in files )
			{
				var match = nameRegex.Match( file );

				// Yielding once per file spreads the matching and load requests across frames.
				yield return null;

				if ( match.Success )
				{
					var name = match.Groups[ 1 ].Value;

					LoadSaveInfo( name, ( returnOutcome, returnInfo ) =>
					{
						saveInfoReturns.Add( new SaveInfoReturn
						{
							outcome = returnOutcome,
							info = returnInfo
						} );
					} );
				}
				else
					expectedInfoReturns--;
			}

			// Cached infos are answered at once inside LoadSaveInfo and others arrive later. This
			// loop waits until every requested answer is in the list.
			while ( saveInfoReturns.Count < expectedInfoReturns )
				yield return null;

			callback( saveInfoReturns
				.Where( ret => ret.outcome == SaveLoad.Outcome.Success )
				.Select( ret => ret.info )
				.ToArray() );
		}
	}
}
