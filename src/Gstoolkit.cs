/*
 * Declares a save and load interface for game state, keyed by player id and slot number. Results
 * come back through a Callback that receives an OperationResult holding an Error kind and a remote
 * game state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Gstoolkit : MonoBehaviour {

	public class GameState {
	}

	public class GameStateDiff {
	}

	public enum Error { Conflict, NetworkError, ServerError , ExceedMaxSize, Other };

	public class OperationResult {
		private Error error;
		private GameState remoteGameState;
	}

	public delegate void Callback(OperationResult operationResult);

	public IEnumerator SaveGameState(string playerId, int slotNumber, GameState state, Callback callback) {
		yield break;
	}
	
	public IEnumerator LoadGameState(string playerId, int slotNumber, Callback callback) {
		yield break;
	}

	public GameStateDiff GetRemoteDifferences( GameState oldState, GameState newState ) {
		return null;
	}
}
