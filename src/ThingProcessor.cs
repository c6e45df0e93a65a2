/*
 * Moves queued input and output pairs through a background worker thread one at a time, then hands
 * each result back to the caller's thread to finish. AddInputThing queues a pair and signals the
 * worker. The worker takes the oldest pair, runs ProcessThing, publishes the pair in
 * _processedThing and sets _readyForFinalising. It then blocks until Update on the main thread has
 * run FinalizeThing and raised sigThingProcessed. Start must be called before Update or Flush, and
 * Stop or OnScriptReload wakes and ends the worker.
 */
using System.Threading;
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// A generic thing processor base class which uses a threaded queue to counteract
/// I/O bottlenecks, for example fetching textures from HDD or webservers.
/// </summary>
public abstract class ThingProcessor<TInput, TOutput> : IScriptReloadListener, IThingProcessor
{
	/// <summary>
	/// Notify others that something has been processed.
	/// </summary>
	public Action<TInput, TOutput> sigThingProcessed;
	
	/// <summary>
    /// Perform the processing of an input thing into an output thing. This is performed on a separate thread.
    /// </summary>
	protected abstract bool ProcessThing(TInput inputThing, TOutput outputThing);
	
		// INPUTS////////////////////////
	protected List<KeyValuePair<TInput, TOutput>> inputThings = new List<KeyValuePair<TInput, TOutput>>();
	
	public bool IsRunning { get { return _isRunning; } }
	
		// OUTPUTS////////////////////////
	private KeyValuePair<TInput, TOutput> _processedThing = new KeyValuePair<TInput, TOutput>();


	/// <summary>
	/// True while the worker holds an item it has taken. This lets Flush tell an empty queue apart
	/// from an item still in flight.
	/// </summary>
	private volatile bool _processingActive;
	private volatile bool _readyForFinalising;

	/// <summary>
	/// _inputWait wakes the worker when input arrives. _processedWait releases it once the main
	/// thread has finalised the previous item, so at most one item ever waits to be finalised.
	/// </summary>
	private AutoResetEvent _inputWait = new AutoResetEvent(false);
	private AutoResetEvent _processedWait = new AutoResetEvent(false);

	private Thread _thread;
	private volatile bool _isRunning;
	
	private string _name;
	
	// CONSTRUCTOR ///////////////////////////////////////////////////////

		protected ThingProcessor(string name)
		{
			_name = name;
		}


	// INITIALISATION ///////////////////////////////////////////////////////
		
		public virtual void Reset()
		{

		}
	
		public virtual void Start()
		{
			Reset();
			_inputWait.Reset();
			_processedWait.Reset();

			_isRunning = true;
			_thread = new Thread(new ThreadStart(SafeProcessThings));
			_thread.Priority = System.Threading.ThreadPriority.BelowNormal;
			_thread.IsBackground = true;
			_thread.Start();
		}

	// UPDATE ///////////////////////////////////////////////////////

		public void Update()
		{
			FinalizeThings();
		}

		private void FinalizeThings()
		{
			// If FinalizeThing returns false, the item stays pending and is tried again on the
			// next call. The worker stays blocked until then.
			if(_readyForFinalising)
			{
				if(FinalizeThing(_processedThing.Key, _processedThing.Value))
				{				
					KeyValuePair<TInput, TOutput> thing = _processedThing;
					// The pair is copied and the flag cleared before the event fires and before
					// the worker is released. The worker therefore cannot overwrite
					// _processedThing until finalisation is done.
					_readyForFinalising = false;

					if(sigThingProcessed != null)
					{
						sigThingProcessed(thing.Key, thing.Value);
					}
					_processedWait.Set();
				}
			}
		}	

        /// <summary>
        /// FLush the thing processor of all retained things, returns true if the processing thread is still alive.
        /// </summary>
        public bool Flush()
        {
            // Waits in 1 ms steps and finalises on this thread each time, because the worker
            // cannot move past an item until it is finalised here.
            while((InputThingsCount > 0 || _processingActive) && _thread.IsAlive)            
            {
            	_thread.Join(1);
            	FinalizeThings();
            }
            			
			return _thread.IsAlive;
        }
            

		/// <summary>
		/// Stop the threaded processing of things.
		/// </summary>
		public void Stop()
		{
			_isRunning = false;

			if(_thread != null)
			{	
				Debug.Log("STOPPING " + _name);
				// Both events are set so the worker wakes whether it is waiting for input or for
				// finalisation, and then sees _isRunning false.
				_inputWait.Set();
				_processedWait.Set();

				// Waits up to one second for the worker to exit on its own.
				_thread.Join(1000);
				if(_thread.IsAlive)
				{
					_thread.Abort();
				}				
			}
		}
		
		
		public void OnScriptReload()
		{
			if(_isRunning)
			{
				Stop();
			}
		}		


	// INPUT///////////////////////////////////////////////////////

		public int InputThingsCount 
		{
			get 
			{
				int count = 0;
				lock (inputThings)
				{
					count = inputThings.Count;
				}
				
				return count;
			}
		}
		
		public void AddInputThing(TInput inputThing, TOutput outputThing)
		{
			lock (inputThings)
			{
				inputThings.Add(new KeyValuePair<TInput, TOutput>(inputThing, outputThing));
				_inputWait.Set();
			}        
		}

	// PROCESSING ///////////////////////////////////////////////////////
		
		protected void SafeProcessThings()
		{
			try
			{
				ProcessThings();
			}
			catch(Exception e)
			{
				// Any exception ends the worker thread after being logged.
				Debug.LogError(e.ToString());
			}
		}

		protected void ProcessThings()
		{
			do 
			{
                _processingActive = false;
                if (!_isRunning)
					break;

				if(InputThingsCount == 0)
				{
                    // Blocks until AddInputThing or Stop signals.
                    _inputWait.WaitOne();
				}
                else
                {
                    // Input is already queued, so a pending signal is cleared rather than left to
                    // cause a later wake.
                    _inputWait.Reset();
                }
                
				if (!_isRunning) 
					break;
				
				if(inputThings.Count == 0)
				{
					Debug.LogErrorFormat("ThingProcessor was asked to process, but NOTHING THERE! {0}", _name);
					continue;
				}
                else
                {
					_processingActive = true; 
                }

				KeyValuePair<TInput, TOutput> thing;
				lock (inputThings)
				{
					thing = inputThings[0];
					inputThings.RemoveAt(0);
				}

				ProcessThing(thing.Key, thing.Value);
				
				_processedThing = thing;
				_readyForFinalising = true;

				// Blocks until FinalizeThings or Stop releases the worker.
				_processedWait.WaitOne();
			} while(_isRunning);
		}
		/// <summary>
		/// The default accepts every item at once. Overrides can return false to defer finalising.
		/// </summary>
		protected virtual bool FinalizeThing(TInput inputThing, TOutput outputThing)
		{
			return true;
		}
}
