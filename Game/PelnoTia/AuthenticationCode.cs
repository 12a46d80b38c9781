/*
 * Unity asset holding one saved string, hidden from the Inspector.
 */
using System;
using UnityEngine;

namespace PelnoTia
{
	[Serializable]
	public class AuthenticationCode : ScriptableObject
	{
		[HideInInspector]
		[SerializeField]
		public String saveAuthID = null;
	}
}
