using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
using AOT;
using System.Timers;
using System.Threading;

namespace XMPP
{
    class XMPPBridge
    {
        private static Dictionary<string, XMPPClient> clients = new Dictionary<string, XMPPClient>();
        private static Dictionary<string, SynchronizationContext> clientSyncContexts = new Dictionary<string, SynchronizationContext>();
        private static Dictionary<string, Dictionary<string, XMPPRoom>> rooms = new Dictionary<string, Dictionary<string, XMPPRoom>>();
        private static Dictionary<string, Dictionary<string, List<XMPPRoom.Member>>> roomMembers = new Dictionary<string, Dictionary<string, List<XMPPRoom.Member>>>();

        #region c方法

        private const string LIBRARY_NAME = "XMPP";

#if UNITY_IPHONE
		[DllImport ("__Internal")]
#else
		[DllImport(LIBRARY_NAME)]
#endif
        static extern void xmppClientConnect(string identifier,
                                            string host, int port,
                                            string username, string password, string resource,
                                            int maxReConnectCount,
                                            ConnectionConnectCallback connectCallback,
                                            ConnectionConnectFailCallback connectFailCallback,
                                            ConnectionReceivedMessageCallback receivedMessageCallback,
                                            ConnectionDisConnectCallback disConnectCallback,
                                            ConnectionReConnectingCallback reConnectingCallback,
                                            ConnectionReConnectedCallback reConnectedCallback,
                                            bool debug);

#if UNITY_IPHONE
		[DllImport ("__Internal")]
#else
		[DllImport(LIBRARY_NAME)]
#endif
        static extern void xmppClientSendMessage(string identifier, string message);

#if UNITY_IPHONE
		[DllImport ("__Internal")]
#else
		[DllImport(LIBRARY_NAME)]
#endif
        static extern void xmppClientDisConnect(string identifier);

#if UNITY_IPHONE
		[DllImport ("__Internal")]
#else
		[DllImport(LIBRARY_NAME)]
#endif
        static extern void xmppClientJoinRoom(string identifier,
                                              string roomname, string nickname, string password, string service,
                                              RoomJoinCallback joinCallback,
                                              RoomMemberJoinCallback memberJoinCallback,
                                              RoomJoinFailCallback joinFailCallback,
                                              RoomLeaveCallback leaveCallback,
                                              RoomMemberLeaveCallback memberLeaveCallback,
                                              RoomBeKickCallback beKickCallback,
                                              RoomMemberBeKickCallback memberBeKickCallback,
                                              RoomReceivedMessageCallback receivedMessageCallback);

#if UNITY_IPHONE
		[DllImport ("__Internal")]
#else
		[DllImport(LIBRARY_NAME)]
#endif
        static extern void xmppClientSendRoomMessage(string identifier, string roomname, string service, string message);

#if UNITY_IPHONE
		[DllImport ("__Internal")]
#else
		[DllImport(LIBRARY_NAME)]
#endif
        static extern void xmppClientLeaveRoom(string identifier,string roomname, string service);

        internal delegate void ConnectionConnectCallback(string identifier);
        internal delegate void ConnectionConnectFailCallback(string identifier, XMPPClient.ConnectionError error);
        internal delegate void ConnectionReceivedMessageCallback(string identifier, string message, string username, XMPPClient.MessageType type);
        internal delegate void ConnectionDisConnectCallback(string identifier, XMPPClient.ConnectionError error);
        internal delegate void ConnectionReConnectingCallback(string identifier);
        internal delegate void ConnectionReConnectedCallback(string identifier);

        internal delegate void RoomJoinCallback(string identifier, string roomname, string service, XMPPRoom.Affiliation affiliation, XMPPRoom.Role role);
        internal delegate void RoomMemberJoinCallback(string identifier, string roomname, string service, string nickname, XMPPRoom.Affiliation affiliation, XMPPRoom.Role role);
        internal delegate void RoomJoinFailCallback(string identifier, string roomname, string service, XMPPRoom.StanzaError error);
        internal delegate void RoomLeaveCallback(string identifier, string roomname, string service);
        internal delegate void RoomMemberLeaveCallback(string identifier, string roomname, string service, string nickname);
        internal delegate void RoomBeKickCallback(string identifier, string roomname, string service,string reason);
        internal delegate void RoomMemberBeKickCallback(string identifier, string roomname, string service, string reason, string nickname);
        internal delegate void RoomReceivedMessageCallback(string identifier, string roomname, string service, string nickname, string message);

        #endregion

        #region c# call
        internal static void xmppClientConnect(XMPPClient client,SynchronizationContext syncContext)
        {
            if (clients.ContainsKey(client.identifier))
            {
                XMPPClient c = clients[client.identifier];
                if (c.isconnected)
                {
                    return;
                }
                else
                {
                    clients.Remove(client.identifier);
                    if (clientSyncContexts.ContainsKey(client.identifier))
                    {
                        clientSyncContexts.Remove(client.identifier);
                    }
                }
            }
            clients[client.identifier] = client;
            if (syncContext != null)
            {
                clientSyncContexts[client.identifier] = syncContext;
            }
            xmppClientConnect(client.identifier,
                              client.config.host, client.config.port,
                              client.config.username, client.config.password, client.config.resource,
                              client.maxReConnectCount,
                              connectionConnectCallback,
                              connectionConnectFailCallback,
                              connectionReceivedMessageCallback,
                              connectionDisConnectCallback,
                              connectionReConnectingCallback,
                              connectionReConnectedCallback,
                              client.debug);
        }

        internal static void xmppClientSendMessage(XMPPClient client, string message)
        {
            xmppClientSendMessage(client.identifier, message);
        }

        internal static void xmppClientDisConnect(XMPPClient client)
        {
            xmppClientDisConnect(client.identifier);
        }

        internal static void xmppClientJoinRoom(XMPPRoom room,long timeout)
        {
            //判断房间是否合法
            if (!room.client.isconnected)
            {
                if (room.joinFailCallback != null)
                {
                    room.joinFailCallback(room, XMPPRoom.StanzaError.StanzaErrorClientDisConnected);
                }
                return;
            }
            Dictionary<string, XMPPRoom> clientRooms;
            if (rooms.ContainsKey(room.client.identifier))
            {
                clientRooms = rooms[room.client.identifier];
            }
            else
            {
                clientRooms = new Dictionary<string, XMPPRoom>();
                rooms[room.client.identifier] = clientRooms;
            }
            if (clientRooms.ContainsKey(room.config.service+room.config.roomname))
            {
                if (room.joinFailCallback != null)
                {
                    room.joinFailCallback(room,XMPPRoom.StanzaError.StanzaErrorHasJoined);
                }
                return;
            }
            clientRooms[room.config.service+room.config.roomname] = room;
            //开始加入房间
            room.roomJoinState = XMPPRoom.RoomJoinState.RoomJoinStateJoining;
            if (timeout > 0)
            {
                MyTimer timer = new MyTimer();
                timer.room = room;
                timer.Interval = timeout*1000;
                timer.Elapsed+=new ElapsedEventHandler(joinRoomTimeout);
                timer.AutoReset = false;
                timer.Enabled = true;
                timer.Start();
            }
            xmppClientJoinRoom(room.client.identifier,
                               room.config.roomname, room.config.nickname,room.config.password, room.config.service,
                               roomJoinCallback,
                               roomMemberJoinCallback,
                               roomJoinFailCallback,
                               roomLeaveCallback,
                               roomMemberLeaveCallback,
                               roomBeKickCallback,
                               roomMemberBeKickCallback,
                               roomReceivedMessageCallback);
        }

        private class MyTimer : System.Timers.Timer
        {
            internal XMPPRoom room;
        }

        private static void joinRoomTimeout(System.Object source, ElapsedEventArgs e)
        {
            MyTimer timer = (MyTimer)source;
            XMPPRoom room = timer.room;
            if (room.roomJoinState == XMPPRoom.RoomJoinState.RoomJoinStateJoining)
            {
                roomJoinFailCallback(room.client.identifier,room.config.roomname,room.config.service,XMPPRoom.StanzaError.StanzaErrorJoinTimeout);
                room.leave();
            }
        }

        internal static void xmppClientSendRoomMessage(XMPPRoom room,string message)
        {
            xmppClientSendRoomMessage(room.client.identifier, room.config.roomname, room.config.service, message);
        }
        internal static void xmppClientLeaveRoom(XMPPRoom room)
        {
            xmppClientLeaveRoom(room.client.identifier,room.config.roomname,room.config.service);
        }

        internal static List<XMPPRoom.Member> xmppClientGetRoomMembers(XMPPRoom room)
        {
            List<XMPPRoom.Member> members = null;
            if (roomMembers.ContainsKey(room.client.identifier))
            {
                Dictionary<string, List<XMPPRoom.Member>> clientMembers = roomMembers[room.client.identifier];
                if (clientMembers.ContainsKey(room.config.service+room.config.roomname))
                {
                    members = clientMembers[room.config.service + room.config.roomname];
                }
            }
            return members;
        }
        #endregion

        #region c# callback
        [MonoPInvokeCallback(typeof(ConnectionConnectCallback))]
        private static void connectionConnectCallback(string identifier)
        {
            if (!clients.ContainsKey(identifier))
            {
                return;
            }
            XMPPClient client = clients[identifier];
            client.isconnected = true;
            if (client.connectCallback != null)
            {
                if (clientSyncContexts.ContainsKey(identifier))
                {
                    SynchronizationContext syncContext = clientSyncContexts[identifier];
                    syncContext.Send(connectionConnectCallbackUI,new List<object> {client});
                }else{
                    client.connectCallback(client);
                }
            }
        }
        private static void connectionConnectCallbackUI(System.Object obj)
        {
            List<object> dataList = (List<object>)obj;
            XMPPClient client = (XMPPClient)dataList[0];
            client.connectCallback(client);
        }

        [MonoPInvokeCallback(typeof(ConnectionReceivedMessageCallback))]
        private static void connectionReceivedMessageCallback(string identifier, string message, string username, XMPPClient.MessageType type)
        {
            XMPPClient client = clients[identifier];
            if (client.receivedMessageCallback != null)
            {
                if (clientSyncContexts.ContainsKey(identifier))
                {
                    SynchronizationContext syncContext = clientSyncContexts[identifier];
                    syncContext.Send(connectionReceivedMessageCallbackUI, new List<object> { client, message, type,username });
                }else{
                    client.receivedMessageCallback(client, message, username, type);
                }
            }
        }
        private static void connectionReceivedMessageCallbackUI(System.Object obj)
        {
            List<object> dataList = (List<object>)obj;
            XMPPClient client = (XMPPClient)dataList[0];
            string message = (string)dataList[1];
            XMPPClient.MessageType type = (XMPPClient.MessageType)dataList[2];
            string username = (string)dataList[3];
            client.receivedMessageCallback(client, message, username, type);
        }

        [MonoPInvokeCallback(typeof(ConnectionConnectFailCallback))]
        private static void connectionConnectFailCallback(string identifier, XMPPClient.ConnectionError error)
        {
            if (clients.ContainsKey(identifier))
            {
                XMPPClient client = clients[identifier];
                client.isconnected = false;
                if (client.connectFailCallback != null)
                {
                    if (clientSyncContexts.ContainsKey(identifier))
                    {
                        SynchronizationContext syncContext = clientSyncContexts[identifier];
                        syncContext.Send(connectionConnectFailCallbackUI, new List<object> { client, error });
                    }else{
                        client.connectFailCallback(client, error);
                    }
                }
                clients.Remove(identifier);
                if (clientSyncContexts.ContainsKey(identifier))
                {
                    clientSyncContexts.Remove(identifier);
                }
            }
        }
        private static void connectionConnectFailCallbackUI(System.Object obj)
        {
            List<object> dataList = (List<object>)obj;
            XMPPClient client = (XMPPClient)dataList[0];
            XMPPClient.ConnectionError error = (XMPPClient.ConnectionError)dataList[1];
            client.connectFailCallback(client, error);
        }

        [MonoPInvokeCallback(typeof(ConnectionDisConnectCallback))]
        private static void connectionDisConnectCallback(string identifier, XMPPClient.ConnectionError error)
        {
            if (clients.ContainsKey(identifier))
            {
                XMPPClient client = clients[identifier];
                client.isconnected = false;
                if (client.disConnectCallback != null)
                {
                    if (clientSyncContexts.ContainsKey(identifier))
                    {
                        SynchronizationContext syncContext = clientSyncContexts[identifier];
                        syncContext.Send(connectionDisConnectCallbackUI, new List<object> { client, error });
                    }else{
                        client.disConnectCallback(client, error);
                    }
                }
                clients.Remove(identifier);
                if (roomMembers.ContainsKey(identifier))
                {
                    roomMembers.Remove(identifier);
                }
                if (clientSyncContexts.ContainsKey(identifier))
                {
                    clientSyncContexts.Remove(identifier);
                }
            }
        }
        private static void connectionDisConnectCallbackUI(System.Object obj)
        {
            List<object> dataList = (List<object>)obj;
            XMPPClient client = (XMPPClient)dataList[0];
            XMPPClient.ConnectionError error = (XMPPClient.ConnectionError)dataList[1];
            client.disConnectCallback(client, error);
        }

        [MonoPInvokeCallback(typeof(ConnectionReConnectingCallback))]
        private static void connectionReConnectingCallback(string identifier)
        {
            if (clients.ContainsKey(identifier))
            {
                XMPPClient client = clients[identifier];
                client.isconnected = false;
                if (client.reConnectingCallback != null)
                {
                    if (clientSyncContexts.ContainsKey(identifier))
                    {
                        SynchronizationContext syncContext = clientSyncContexts[identifier];
                        syncContext.Send(connectionReConnectingCallbackUI, new List<object> {client});
                    }else{
                        client.reConnectingCallback(client);
                    }
                }
            }
        }
        private static void connectionReConnectingCallbackUI(System.Object obj)
        {
            List<object> dataList = (List<object>)obj;
            XMPPClient client = (XMPPClient)dataList[0];
            client.reConnectingCallback(client);
        }

        [MonoPInvokeCallback(typeof(ConnectionReConnectedCallback))]
        private static void connectionReConnectedCallback(string identifier)
        {
            if (clients.ContainsKey(identifier))
            {
                XMPPClient client = clients[identifier];
                client.isconnected = true;
                if (client.reConnectedCallback != null)
                {
                    if (clientSyncContexts.ContainsKey(identifier))
                    {
                        SynchronizationContext syncContext = clientSyncContexts[identifier];
                        syncContext.Send(connectionReConnectedCallbackUI, new List<object> {client});
                    }else{
                        client.reConnectedCallback(client);
                    }
                }
            }
        }
        private static void connectionReConnectedCallbackUI(System.Object obj)
        {
            List<object> dataList = (List<object>)obj;
            XMPPClient client = (XMPPClient)dataList[0];
            client.reConnectedCallback(client);
        }


        [MonoPInvokeCallback(typeof(RoomJoinCallback))]
        private static void roomJoinCallback(string identifier, string roomname, string service, XMPPRoom.Affiliation affiliation, XMPPRoom.Role role)
        {
            if (rooms.ContainsKey(identifier))
            {
                Dictionary<string, XMPPRoom> clientRooms = rooms[identifier];
                if (clientRooms.ContainsKey(service+roomname))
                {
                    XMPPRoom room = clientRooms[service+roomname];
                    room.affiliation = affiliation;
                    room.role = role;
                    room.roomJoinState = XMPPRoom.RoomJoinState.RoomJoinStateJoined;

                    //保存自己到房间用户列表
                    Dictionary<string, List<XMPPRoom.Member>> clientMembers;
                    List<XMPPRoom.Member> members;
                    if (roomMembers.ContainsKey(identifier))
                    {
                        clientMembers = roomMembers[identifier];
                        if (clientMembers.ContainsKey(service+roomname))
                        {
                            members = clientMembers[service+roomname];
                        }else{
                            members = new List<XMPPRoom.Member>();
                            clientMembers[service+roomname] = members;
                        }
                    }else{
                        clientMembers = new Dictionary<string, List<XMPPRoom.Member>>();
                        roomMembers[identifier] = clientMembers;
                        members = new List<XMPPRoom.Member>();
                        clientMembers[service+roomname] = members;
                    }
                    XMPPRoom.Member m = new XMPPRoom.Member();
                    m.affiliation = affiliation;
                    m.role = role;
                    m.nickname = room.config.nickname;
                    members.Add(m);

                    //回调上层
                    if (room.joinCallback !=null)
                    {
                        if (clientSyncContexts.ContainsKey(identifier))
                        {
                            SynchronizationContext syncContext = clientSyncContexts[identifier];
                            syncContext.Send(roomJoinCallbackUI,new List<object>{room,affiliation,role});
                        }else{
                            room.joinCallback(room,affiliation,role);
                        }
                    }
                }
            }
        }
        private static void roomJoinCallbackUI(System.Object obj)
        {
            List<object> dataList = (List<object>)obj;
            XMPPRoom room = (XMPPRoom)dataList[0];
            XMPPRoom.Affiliation affiliation = (XMPPRoom.Affiliation)dataList[1];
            XMPPRoom.Role role = (XMPPRoom.Role)dataList[2];
            room.joinCallback(room,affiliation,role);
        }

        [MonoPInvokeCallback(typeof(RoomMemberJoinCallback))]
        private static void roomMemberJoinCallback(string identifier, string roomname, string service, string nickname, XMPPRoom.Affiliation affiliation, XMPPRoom.Role role)
        {
            if (rooms.ContainsKey(identifier))
            {
                Dictionary<string, XMPPRoom> clientRooms = rooms[identifier];
                if (clientRooms.ContainsKey(service+roomname))
                {
                    XMPPRoom room = clientRooms[service+roomname];
                    //保存成员到房间用户列表
                    Dictionary<string, List<XMPPRoom.Member>> clientMembers;
                    List<XMPPRoom.Member> members;
                    if (roomMembers.ContainsKey(identifier))
                    {
                        clientMembers = roomMembers[identifier];
                        if (clientMembers.ContainsKey(service+roomname))
                        {
                            members = clientMembers[service+roomname];
                        }else{
                            members = new List<XMPPRoom.Member>();
                            clientMembers[service+roomname] = members;
                        }
                    }else{
                        clientMembers = new Dictionary<string, List<XMPPRoom.Member>>();
                        roomMembers[identifier] = clientMembers;
                        members = new List<XMPPRoom.Member>();
                        clientMembers[service+roomname] = members;
                    }
                    XMPPRoom.Member m = new XMPPRoom.Member();
                    m.affiliation = affiliation;
                    m.role = role;
                    m.nickname = nickname;
                    members.Add(m);

                    //回调
                    if (room.memberJoinCallback !=null)
                    {
                        if (clientSyncContexts.ContainsKey(identifier))
                        {
                            SynchronizationContext syncContext = clientSyncContexts[identifier];
                            syncContext.Send(roomMemberJoinCallbackUI,new List<object>{room,nickname,affiliation,role});
                        }else{
                            room.memberJoinCallback(room,nickname,affiliation,role);
                        }
                    }
                }
            }
        }
        private static void roomMemberJoinCallbackUI(System.Object obj)
        {
            List<object> dataList = (List<object>)obj;
            XMPPRoom room = (XMPPRoom)dataList[0];
            string nickname = (string)dataList[1];
            XMPPRoom.Affiliation affiliation = (XMPPRoom.Affiliation)dataList[2];
            XMPPRoom.Role role = (XMPPRoom.Role)dataList[3];
            room.memberJoinCallback(room, nickname, affiliation, role);
        }

        [MonoPInvokeCallback(typeof(RoomJoinFailCallback))]
        private static void roomJoinFailCallback(string identifier, string roomname, string service, XMPPRoom.StanzaError error)
        {
            if (rooms.ContainsKey(identifier))
            {
                Dictionary<string, XMPPRoom> clientRooms = rooms[identifier];
                if (clientRooms.ContainsKey(service+roomname))
                {
                    XMPPRoom room = clientRooms[service+roomname];
                    room.roomJoinState = XMPPRoom.RoomJoinState.RoomJoinStateJoinFailed;
                    if (room.joinFailCallback !=null)
                    {
                        if (clientSyncContexts.ContainsKey(identifier))
                        {
                            SynchronizationContext syncContext = clientSyncContexts[identifier];
                            syncContext.Send(roomJoinFailCallbackUI,new List<object>{room,error});
                        }else{
                            room.joinFailCallback(room,error);
                        }
                    }
                    clientRooms.Remove(service+roomname);
                }
                if (clientRooms.Count == 0)
                {
                    rooms.Remove(identifier);
                }
            }
        }
        private static void roomJoinFailCallbackUI(System.Object obj)
        {
            List<object> dataList = (List<object>)obj;
            XMPPRoom room = (XMPPRoom)dataList[0];
            XMPPRoom.StanzaError error = (XMPPRoom.StanzaError)dataList[1];
            room.joinFailCallback(room, error);
        }

        [MonoPInvokeCallback(typeof(RoomLeaveCallback))]
        private static void roomLeaveCallback(string identifier, string roomname,string service)
        {
            if (rooms.ContainsKey(identifier))
            {
                Dictionary<string, XMPPRoom> clientRooms = rooms[identifier];
                if (clientRooms.ContainsKey(service+roomname))
                {
                    XMPPRoom room = clientRooms[service+roomname];
                    //清理该房间的用户列表
                    if (roomMembers.ContainsKey(identifier))
                    {
                        Dictionary<string, List<XMPPRoom.Member>> clientMembers = roomMembers[identifier];
                        if (clientMembers.ContainsKey(service+roomname))
                        {
                            clientMembers.Remove(service+roomname);
                        }
                    }

                    //回调
                    if (room.roomJoinState != XMPPRoom.RoomJoinState.RoomJoinStateNone)
                    {
                        room.roomJoinState = XMPPRoom.RoomJoinState.RoomJoinStateNone;
                        if (room.leaveCallback !=null)
                        {
                            if (clientSyncContexts.ContainsKey(identifier))
                            {
                                SynchronizationContext syncContext = clientSyncContexts[identifier];
                                syncContext.Send(roomLeaveCallbackUI,new List<object>{room});
                            }else{
                                room.leaveCallback(room);
                            }
                        }
                    }
                    clientRooms.Remove(service+roomname);
                }
                if (clientRooms.Count == 0)
                {
                    rooms.Remove(identifier);
                }
            }
        }
        private static void roomLeaveCallbackUI(System.Object obj)
        {
            List<object> dataList = (List<object>)obj;
            XMPPRoom room = (XMPPRoom)dataList[0];
            room.leaveCallback(room);
        }

        [MonoPInvokeCallback(typeof(RoomMemberLeaveCallback))]
        private static void roomMemberLeaveCallback(string identifier,string roomname,string service, string nickname)
        {
            if (rooms.ContainsKey(identifier))
            {
                Dictionary<string, XMPPRoom> clientRooms = rooms[identifier];
                if (clientRooms.ContainsKey(service+roomname))
                {
                    XMPPRoom room = clientRooms[service+roomname];
                    //更新用户列表 
                    Dictionary<string, List<XMPPRoom.Member>> clientMembers;
                    List<XMPPRoom.Member> members;
                    if (roomMembers.ContainsKey(identifier))
                    {
                        clientMembers = roomMembers[identifier];
                        if (clientMembers.ContainsKey(service+roomname))
                        {
                            members = clientMembers[service+roomname];
                        }else{
                            members = new List<XMPPRoom.Member>();
                            clientMembers[service+roomname] = members;
                        }
                    }else{
                        clientMembers = new Dictionary<string, List<XMPPRoom.Member>>();
                        roomMembers[identifier] = clientMembers;
                        members = new List<XMPPRoom.Member>();
                        clientMembers[service+roomname] = members;
                    }
                    foreach (XMPPRoom.Member member in members)
                    {
                        if (member.nickname.Equals(nickname))
                        {
                            members.Remove(member);
                            break;
                        }
                    }
                    //回调
                    if (room.memberLeaveCallback !=null)
                    {
                        if (clientSyncContexts.ContainsKey(identifier))
                        {
                            SynchronizationContext syncContext = clientSyncContexts[identifier];
                            syncContext.Send(roomMemberLeaveCallbackUI,new List<object>{room,nickname});
                        }else{
                            room.memberLeaveCallback(room,nickname);
                        }
                    }
                }
            }
        }
        private static void roomMemberLeaveCallbackUI(System.Object obj)
        {
            List<object> dataList = (List<object>)obj;
            XMPPRoom room = (XMPPRoom)dataList[0];
            string nickname = (string)dataList[1];
            room.memberLeaveCallback(room, nickname);
        }

        [MonoPInvokeCallback(typeof(RoomBeKickCallback))]
        private static void roomBeKickCallback(string identifier, string roomname, string service, string reason)
        {
            if (rooms.ContainsKey(identifier))
            {
                Dictionary<string, XMPPRoom> clientRooms = rooms[identifier];
                if (clientRooms.ContainsKey(service+roomname))
                {
                    XMPPRoom room = clientRooms[service+roomname];
                    //更新用户列表
                    if (roomMembers.ContainsKey(identifier))
                    {
                        Dictionary<string, List<XMPPRoom.Member>> clientMembers = roomMembers[identifier];
                        if (clientMembers.ContainsKey(service+roomname))
                        {
                            clientMembers.Remove(service+roomname);
                        }
                    }
                    //回调
                    if (room.roomJoinState != XMPPRoom.RoomJoinState.RoomJoinStateNone)
                    {
                        room.roomJoinState = XMPPRoom.RoomJoinState.RoomJoinStateNone;
                        if (room.beKickCallback != null)
                        {
                            if (clientSyncContexts.ContainsKey(identifier))
                            {
                                SynchronizationContext syncContext = clientSyncContexts[identifier];
                                syncContext.Send(roomBeKickCallbackUI,new List<object>{room,reason});
                            }else{
                                room.beKickCallback(room,reason);
                            }
                        }
                    }
                    clientRooms.Remove(service+roomname);
                }
                if (clientRooms.Count == 0)
                {
                    rooms.Remove(identifier);
                }
            }
        }
        private static void roomBeKickCallbackUI(System.Object obj)
        {
            List<object> dataList = (List<object>)obj;
            XMPPRoom room = (XMPPRoom)dataList[0];
            string reason = (string)dataList[1];
            room.beKickCallback(room,reason);
        }

        [MonoPInvokeCallback(typeof(RoomMemberBeKickCallback))]
        private static void roomMemberBeKickCallback(string identifier, string roomname, string service, string reason, string nickname)
        {
            if (rooms.ContainsKey(identifier))
            {
                Dictionary<string, XMPPRoom> clientRooms = rooms[identifier];
                if (clientRooms.ContainsKey(service+roomname))
                {
                    XMPPRoom room = clientRooms[service+roomname];
                    //更新用户列表
                    Dictionary<string, List<XMPPRoom.Member>> clientMembers;
                    List<XMPPRoom.Member> members;
                    if (roomMembers.ContainsKey(identifier))
                    {
                        clientMembers = roomMembers[identifier];
                        if (clientMembers.ContainsKey(service+roomname))
                        {
                            members = clientMembers[service+roomname];
                        }else{
                            members = new List<XMPPRoom.Member>();
                            clientMembers[service+roomname] = members;
                        }
                    }else{
                        clientMembers = new Dictionary<string, List<XMPPRoom.Member>>();
                        roomMembers[identifier] = clientMembers;
                        members = new List<XMPPRoom.Member>();
                        clientMembers[service+roomname] = members;
                    }
                    foreach (XMPPRoom.Member m in members)
                    {
                        if (m.nickname.Equals(nickname))
                        {
                            members.Remove(m);
                            break;
                        }
                    }
                    //回调
                    if (room.memberBeKickCallback != null)
                    {
                        if (clientSyncContexts.ContainsKey(identifier))
                        {
                            SynchronizationContext syncContext = clientSyncContexts[identifier];
                            syncContext.Send(roomMemberBeKickCallbackUI,new List<object>{room,reason,nickname});
                        }else{
                            room.memberBeKickCallback(room,reason,nickname);
                        }
                    }
                }
            }
        }
        private static void roomMemberBeKickCallbackUI(System.Object obj)
        {
            List<object> dataList = (List<object>)obj;
            XMPPRoom room = (XMPPRoom)dataList[0];
            string reason = (string)dataList[1];
            string nickname = (string)dataList[2];
            room.memberBeKickCallback(room,reason,nickname);
        }

        [MonoPInvokeCallback(typeof(RoomReceivedMessageCallback))]
        private static void roomReceivedMessageCallback(string identifier, string roomname, string service, string nickname,string message)
        {
            if (rooms.ContainsKey(identifier))
            {
                Dictionary<string, XMPPRoom> clientRooms = rooms[identifier];
                if (clientRooms.ContainsKey(service+roomname))
                {
                    XMPPRoom room = clientRooms[service+roomname];
                    //回调
                    if (room.receivedMessageCallback != null)
                    {
                        if (clientSyncContexts.ContainsKey(identifier))
                        {
                            SynchronizationContext syncContext = clientSyncContexts[identifier];
                            syncContext.Send(roomReceivedMessageCallbackUI,new List<object>{room,nickname,message});
                        }else{
                            room.receivedMessageCallback(room,nickname,message);
                        }
                    }
                }
            }
        }
        private static void roomReceivedMessageCallbackUI(System.Object obj)
        {
            List<object> dataList = (List<object>)obj;
            XMPPRoom room = (XMPPRoom)dataList[0];
            string nickname = (string)dataList[1];
            string message = (string)dataList[2];
            room.receivedMessageCallback(room,nickname,message);
        }
        #endregion
    }
}
