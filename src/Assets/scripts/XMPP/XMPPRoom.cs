/*
 * Models one multi-user chat room. Config normalises the room name and service to lowercase, using
 * "conference" when no service is given. join records the client and hands the room and a timeout
 * to XMPPBridge; leave, sendMessage and getMembers forward to the bridge as well. affiliation,
 * role and roomJoinState have internal setters and are filled from inside the assembly, while
 * callers assign the public delegate fields to receive room events.
 */
using System;
using System.Collections.Generic;

namespace XMPP {
	public class XMPPRoom {
		/// <summary>
		/// A class, unlike XMPPClient.Config, so a room and its creator share the same Config
		/// instance.
		/// </summary>
		public class Config {
			public Config (string roomname) {
				this.roomname = roomname;
				service = "conference";
			}
			/// <summary>
			/// The assignment in the if block changes the parameter, not the property, so null or
			/// "" become "conference" before being stored. A whitespace-only service is kept as is
			/// and then lowercased.
			/// </summary>
			public Config (string roomname,string service) {
				this.roomname = roomname;
				if (service == null || service.Equals (string.Empty)) {
					service = "conference";
				}
				this.service = service;
			}

			private string proomname;
			/// <summary>
			/// The setter lowercases its value, so "Room_A" is stored as "room_a";
			/// GlobalListener.Roomid reads this lowercased name. A null room name throws in
			/// ToLower.
			/// </summary>
			public string roomname { 
				get { return proomname; }
				private set { proomname = value.ToLower(); }
			}
			private string pservice;
			public string service {
				get { return pservice; }
				private set { pservice = value.ToLower(); }
			}
			/// <summary>
			/// Unlike the name and service, nickname and password are stored exactly as given.
			/// </summary>
			public string nickname;
			public string password;
		}
		/// <summary>
		/// The trailing numbers are HTTP-style codes, and several values share one (four use 400).
		/// The last three describe client-side join failures rather than server replies.
		/// </summary>
		public enum StanzaError {
			StanzaErrorBadRequest,     /* 400 */
			StanzaErrorConflict,       /* 409 */
			StanzaErrorFeatureNotImplemented, /* 501 */
			StanzaErrorForbidden,      /* 403 */
			StanzaErrorGone,           /* 302 */
			StanzaErrorInternalServerError,   /* 500 */
			StanzaErrorItemNotFound,          /* 404 */
			StanzaErrorJidMalformed,          /* 400 */
			StanzaErrorNotAcceptable,         /* 406 */
			StanzaErrorNotAllowed,            /* 405 */
			StanzaErrorNotAuthorized,         /* 401 */
			StanzaErrorNotModified,           /* 304 */
			StanzaErrorPaymentRequired,       /* 402 */
			StanzaErrorRecipientUnavailable,  /* 404 */
			StanzaErrorRedirect,              /* 302 */
			StanzaErrorRegistrationRequired,  /* 407 */
			StanzaErrorRemoteServerNotFound,  /* 404 */
			StanzaErrorRemoteServerTimeout,   /* 504 */
			StanzaErrorResourceConstraint,    /* 500 */
			StanzaErrorServiceUnavailable,    /* 503 */
			StanzaErrorSubscribtionRequired,  /* 407 */
			StanzaErrorUndefinedCondition,    /* 500 */
			StanzaErrorUnexpectedRequest,     /* 400 */
			StanzaErrorUnknownSender,         /* 400 */
			StanzaErrorUndefined,			  /* N/A */
			StanzaErrorHasJoined,			  /* join room has joined */
			StanzaErrorJoinTimeout,			  /* join room time out */
			StanzaErrorClientDisConnected,	  /* client disconnected while in joining */
		}
		public enum Affiliation {
			AffiliationNone,
			AffiliationOutcast,
			AffiliationMember,
			AffiliationOwner,
			AffiliationAdmin,
			AffiliationOccupant,
			AffiliationInvalid
		}
		public enum Role {
			RoleNone,
			RoleVisitor,
			RoleParticipant,
			RoleModerator,
			RoleInvalid
		}
		public struct Member {
			public string nickname;
			public Affiliation affiliation;
			public Role role;
		}
		internal enum RoomJoinState {
			RoomJoinStateNone,
			RoomJoinStateJoining,
			RoomJoinStateJoined,
			RoomJoinStateJoinFailed,
		}
		/// <summary>
		/// Only code in this assembly can change the join state; outside callers can neither read
		/// nor set it.
		/// </summary>
		internal RoomJoinState roomJoinState;
		private Config pconfig;
		private XMPPClient pclient;
		private Affiliation paffiliation;
		private Role prole;

		public Config config {
			get { return pconfig; }
			private set { pconfig = value; }
		}
		public XMPPClient client {
			get { return pclient; }
			private set { pclient = value; }
		}
		public Affiliation affiliation {
			get { return paffiliation; }
			internal set { paffiliation = value; }
		}
		public Role role {
			get { return prole; }
			internal set { prole = value; }
		}
		/// <summary>
		/// The constructor stores only config, so client stays null until join is called.
		/// </summary>
		public XMPPRoom(Config config) {
			this.config = config;
		}
		/// <summary>
		/// Delegates with a timeout of 10.
		/// </summary>
		public void join (XMPPClient client) {
			join (client,10);
		}
		/// <summary>
		/// client is set before the bridge call, so the bridge can reach the connection through
		/// room.client.
		/// </summary>
		public void join (XMPPClient client,long timeout) {
			this.client = client;
			XMPPBridge.xmppClientJoinRoom (this,timeout);
		}
		/// <summary>
		/// Uses the client stored by join; GlobalListener calls this on disconnect and on
		/// application quit.
		/// </summary>
		public void leave () {
			XMPPBridge.xmppClientLeaveRoom (this);
		}
		public void sendMessage (string message) {
			XMPPBridge.xmppClientSendRoomMessage (this, message);
		}
		public List<Member> getMembers () {
			return XMPPBridge.xmppClientGetRoomMembers (this);
		}
		/// <summary>
		/// GlobalListener.ReceivedRoomMessageCallback is static and matches
		/// RoomReceivedMessageCallback, so it can be assigned to receivedMessageCallback. Assigning
		/// any of these fields replaces the previous handler rather than adding to it.
		/// </summary>
		public delegate void RoomJoinCallback(XMPPRoom room,Affiliation affiliation,Role role);
		public delegate void RoomMemberJoinCallback(XMPPRoom room,string nickname,Affiliation affiliation,Role role);
		public delegate void RoomJoinFailCallback(XMPPRoom room,StanzaError error);
		public delegate void RoomLeaveCallback(XMPPRoom room);
		public delegate void RoomMemberLeaveCallback(XMPPRoom room,string nickname);
		public delegate void RoomBeKickCallback(XMPPRoom room,string reason);
		public delegate void RoomMemberBeKickCallback(XMPPRoom room,string reason,string nickname);
		public delegate void RoomReceivedMessageCallback(XMPPRoom room,string nickname,string message);
		public RoomJoinCallback joinCallback;
		public RoomMemberJoinCallback memberJoinCallback;
		public RoomJoinFailCallback joinFailCallback;
		public RoomLeaveCallback leaveCallback;
		public RoomMemberLeaveCallback memberLeaveCallback;
		public RoomBeKickCallback beKickCallback;
		public RoomMemberBeKickCallback memberBeKickCallback;
		public RoomReceivedMessageCallback receivedMessageCallback;
	}
}
