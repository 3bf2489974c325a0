/*
 * Keeps weak references to each loaded scene's Zenject SceneContext, so a maintainer can see
 * whether a context that Unity destroyed is still held in managed memory. Initialize subscribes to
 * the scene loader and records the current scene at once, and each completed load after that adds
 * one entry. While DisplayInValueMonitor is on, LateTick drops entries whose managed object was
 * collected and pushes each remaining entry's state to the debug value monitor under its label.
 * PrintTrackedSceneContexts logs every entry that still exists, with its container's providers,
 * and Dispose unsubscribes and clears both the monitor values and the list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Fennelia.Debugging;
using ModestTree.Util;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.Scripting;
using UnityEngine.SceneManagement;
using Zenject;

namespace SongsOfConquest.Common.Debugging
{
	public class LeakTracker : ILeakTracker, IInitializable, IDisposable, ILateTickable
	{
		private readonly IDebugValueMonitor _debugValueMonitor;
		private readonly ISceneLoader _sceneLoader;
		private readonly List<TrackedObject> _trackedObjects;

		private bool _displayInValueMonitor = false;
		/// <summary>
		/// Turning display off clears every value this tracker posted; turning it on posts nothing
		/// here, because the next LateTick fills the values in again.
		/// </summary>
		public bool DisplayInValueMonitor
		{
			get => _displayInValueMonitor;
			set
			{
				if (_displayInValueMonitor == value) return;
				_displayInValueMonitor = value;

				if (!_displayInValueMonitor)
				{
					_debugValueMonitor?.ClearValues(this);
				}
			}
		}

		/// <summary>
		/// Worked out on each read, never stored: Alive while the object exists, Leaked while the
		/// managed wrapper is reachable but Unity reports it destroyed, Null once the garbage
		/// collector has freed it.
		/// </summary>
		private enum ObjectState
		{
			Alive,
			Leaked,
			Null
		}

		private readonly struct TrackedObject
		{
			public readonly string Label;
			public readonly string Name;
			/// <summary>
			/// A weak reference, so tracking a context does not by itself keep it in memory.
			/// </summary>
			public readonly WeakReference<UnityEngine.Object> Reference;
			public ObjectState ObjectState
			{
				get
				{
					if (Reference.TryGetTarget(out UnityEngine.Object obj))
					{
						// UnityEngine.Object overloads ==, which makes a destroyed object compare
						// equal to null even though the wrapper is still reachable, and that case
						// is reported as Leaked.
						return obj != null ? ObjectState.Alive : ObjectState.Leaked;
					}
					return ObjectState.Null;
				}
			}

			public TrackedObject(string name, UnityEngine.Object obj)
			{
				if (obj == null)
				{
					throw new ArgumentNullException(nameof(obj));
				}

				// The label is the monitor key, so two entries with the same name would share one
				// value.
				Label = "Leak Tracker/" + name;
				Name = name;
				Reference = new WeakReference<UnityEngine.Object>(obj);
			}

			public override string ToString() => Name;
		}


		[UnityEngine.Scripting.Preserve]
		public LeakTracker(IDebugValueMonitor debugValueMonitor, ISceneLoader sceneLoader)
		{
			_debugValueMonitor = debugValueMonitor;
			_sceneLoader = sceneLoader;
			_trackedObjects = new List<TrackedObject>(8);
		}

		public void Initialize()
		{
			_sceneLoader.OnSceneLoadCompleted += OnSceneLoadCompleted;
			// Called once here so that the scene already loaded before the subscription is tracked
			// as well.
			OnSceneLoadCompleted();
		}

		public void Dispose()
		{
			_sceneLoader.OnSceneLoadCompleted -= OnSceneLoadCompleted;
			_debugValueMonitor.ClearValues(this);
			_trackedObjects.Clear();
		}

		private void OnSceneLoadCompleted()
		{
			// The scene is looked up by name; if no loaded scene matches, IsValid is false and
			// nothing is recorded for this load.
			var currentScene = SceneManager.GetSceneByName(_sceneLoader.Current.SceneName);

			if (!currentScene.IsValid())
			{
				Debug.LogWarning($"Leaktracker is trying to get root gameobjects on invalid scene {_sceneLoader.Current.SceneName}");
				return;
			}

			// Only the first root whose hierarchy holds a SceneContext is used, and the break
			// keeps it to one entry per load; by default GetComponentInChildren skips inactive
			// objects.
			foreach (GameObject root in currentScene.GetRootGameObjects())
			{
				if (root.GetComponentInChildren<SceneContext>() is SceneContext sceneContext)
				{
					// The scene handle is appended so that two loads of the same scene get
					// different names and labels.
					string name = $"{sceneContext.gameObject.scene.name}/{sceneContext}" +
						          $" ({currentScene.handle.ToString()})";
					_trackedObjects.Add(new TrackedObject(name, sceneContext));
					break;
				}
			}
		}

		public void LateTick()
		{
			// While display is off, no pruning happens either, so entries for collected objects
			// stay in the list.
			if (!_displayInValueMonitor) return;

			// Iterates backwards so that RemoveAt does not shift indices that have not been
			// visited yet.
			for (int i = _trackedObjects.Count - 1; i >= 0; i--)
			{
				if (_trackedObjects[i].ObjectState == ObjectState.Null)
				{
					_debugValueMonitor.ClearValue(_trackedObjects[i].Label);
					_trackedObjects.RemoveAt(i);
				}
			}
		
			foreach (TrackedObject obj in _trackedObjects)
			{
				_debugValueMonitor.SetValue(obj.Label, obj.ObjectState);
			}
		}

		public void PrintTrackedSceneContexts(bool richText)
		{
			// The builder and the scratch list come from Unity pools and go back to them when
			// these scopes are disposed at the end of the method.
			using var sbScope = GenericPool<StringBuilder>.Get(out var sb);
			using var ssScope = CollectionPool<List<object>, object>.Get(out var scratchList);
			
			// A pooled builder can still hold text from an earlier use.
			sb.Clear();

			var injectContext = new InjectContext
			{
				SourceType = InjectSources.Local
			};

			foreach (var obj in _trackedObjects)
			{
				// Entries whose object was collected produce no output at all.
				if (obj.Reference.TryGetTarget(out var target))
				{
					if (richText)
					{
						// Leaked entries are coloured red and Alive ones green; the tag is closed
						// after the provider list.
						if (obj.ObjectState == LeakTracker.ObjectState.Leaked)
						{
							sb.Append(UIStringCache.GetColorTag(FontColor.IconRed));
						}
						else
						{
							sb.Append(UIStringCache.GetColorTag(FontColor.IconGreen));
						}	
					}
					
					sb.AppendFormat("{0} ({1})\n", obj.Name, obj.ObjectState);
					// The cast holds because entries are only ever created from SceneContext
					// components in OnSceneLoadCompleted.
					var providers = ((SceneContext)target).Container.AllProviders;
					foreach (var prov in providers)
					{
						sb.Append(' ', 4);
						Action dummy = null;
						try
						{
							// A cached provider is asked for its instances and the runtime type of
							// the first one is shown; an empty result is thrown so that the catch
							// writes it as an error line.
							if (prov is CachedProvider cachedProvider)
							{
								scratchList.Clear();
								cachedProvider.GetAllInstancesWithInjectSplit(injectContext, null, ref dummy, scratchList);
								if (scratchList.Count == 0) throw new Exception();
								sb.AppendFormat("CachedProvider ({0})", scratchList[0].GetType().Name);
							}
							else
							{
								// Other providers show their declared instance type, and a
								// ValuePair type is printed with both of its generic arguments.
								var type = prov.GetInstanceType(injectContext);
								if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ValuePair<,>))
								{
									var args = type.GetGenericArguments();
									sb.AppendFormat("{0} ValuePair<{1},{2}>", prov.GetType().Name, args[0], args[1]);
								}
								else
								{
									sb.AppendFormat("{0} ({1})", prov.GetType().Name, type.Name);
								}
							}
						}
						catch (Exception e)
						{
							sb.AppendFormat("({0} thrown for {1})", e.GetType().Name, prov.GetType().Name);
						}
						sb.Append('\n');
					}

					if (richText)
					{
						sb.Append("</color>");
					}
				}
			}
			Debug.Log(sb.ToString());
		}
	}
}
