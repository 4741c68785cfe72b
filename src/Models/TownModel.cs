/*
 * Data for town scenery: characters that start at a named position and run lists of actions made
 * of typed steps, simple objects with an optional action, and a pair of animation values.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Models {
    public class TownSpecialStruct {
        public int AnimationSetup;
        public int AnimationCount;

        /// <summary>
        /// The timer argument is stored as AnimationCount.
        /// </summary>
        public TownSpecialStruct(int setup, int timer) {
            AnimationSetup = setup;
            AnimationCount = timer;
        }
    }

	[Serializable]
	public class TownCharacterModel {
		public string Kind;
		public string StartPosition;
		public float Speed;
		public int Limit;
		public List<TownCharacterAction> Actions;
	}

	[Serializable]
	public class TownCharacterAction {
		public List<TownCharacterActionStep> ActionSteps;
	}

	[Serializable]
	public class TownCharacterActionStep {
		public EActionType Type;
		public string Target;
		public int AnimationSetup;
		public int Count;
	}

    [Serializable]
    public class TownSimpleModel {
        public string Kind;
        public string StartPosition;
        public bool WithAction;
    }
}
