// Stand-in for the native Steam libraries steam_api and SteamWrapper: one local user, all data kept in one folder.
/* The folder is $STEAM_STANDIN_DIR, else $HOME/.local/share/steam-standin, read at each SteamAPI_Init. It holds
   stats.txt (stats and achievements), leaderboards.txt, workshop.txt (published files), remote/<name> (remote
   storage) and ugc/<handle> (published file contents). Lobbies and P2P packets live in memory until SteamAPI_Shutdown.
   Built into libsteam_api.so; libSteamWrapper.so only links to it, so both names share this one state.
   Callbacks are queued and fired only inside SteamAPI_RunCallbacks; bool is a 4-byte int, as .NET marshals it. */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

typedef int BOOL;
typedef uint64_t u64;
#define LOCAL_ID 76561197960265729ULL
#define LOCAL_NAME "Player"
#define PAGE 50

static char dir[1024] = ".";
static u64 next_id = 1000;

static char *fpath(char *b, const char *fmt, ...)
{
	va_list ap;
	int n = snprintf(b, 1024, "%s/", dir);
	va_start(ap, fmt);
	vsnprintf(b + n, 1024 - n, fmt, ap);
	va_end(ap);
	return b;
}

static void mkdirs(const char *path)
{
	char b[1024];
	snprintf(b, sizeof b, "%s", path);
	for (char *p = b + 1; *p; p++)
		if (*p == '/') { *p = 0; mkdir(b, 0755); *p = '/'; }
	mkdir(b, 0755);
}

static unsigned char *slurp(const char *path, int *size)
{
	FILE *f = fopen(path, "rb");
	if (!f) return NULL;
	fseek(f, 0, SEEK_END);
	long n = ftell(f);
	fseek(f, 0, SEEK_SET);
	unsigned char *b = malloc(n + 1);
	*size = (int)fread(b, 1, n, f);
	fclose(f);
	return b;
}

static BOOL spit(const char *path, const void *data, int size)
{
	FILE *f = fopen(path, "wb");
	if (!f) return 0;
	BOOL ok = (int)fwrite(data, 1, size, f) == size;
	return fclose(f) == 0 && ok;
}

static int file_size(const char *path)
{
	struct stat st;
	return stat(path, &st) == 0 ? (int)st.st_size : -1;
}

/* ---- callback queue ---- */
enum { CB_BOOL, CB_ID, CB_ENUM, CB_DETAILS, CB_DOWNLOAD, CB_LOBBY };
typedef struct Cb
{
	int kind;
	void *fn;
	BOOL ok;
	u64 a, b, c;
	int n, m;
	uint32_t t1, t2;
	char s[256];
	u64 ids[PAGE];
	struct Cb *next;
} Cb;
static Cb *head, *tail;
typedef void (*LobbyUpdateFn)(BOOL, u64, u64);
static LobbyUpdateFn lobby_cb;

static Cb *queue(int kind, void *fn, BOOL ok, u64 a)
{
	Cb *c = calloc(1, sizeof *c);
	c->kind = kind; c->fn = fn; c->ok = ok; c->a = a;
	if (tail) tail->next = c; else head = c;
	tail = c;
	return c;
}

/* ---- P2P packets: sent ones arrive at the next SteamAPI_RunCallbacks ---- */
typedef struct Pkt { u64 from; uint32_t size; struct Pkt *next; unsigned char data[]; } Pkt;
static Pkt *sent, *inbox;

static void free_pkts(Pkt **l)
{
	while (*l) { Pkt *p = *l; *l = p->next; free(p); }
}

/* ---- stats and achievements ---- */
typedef struct { char type; double v; char name[128]; } Stat;
static Stat stats[512];
static int nstats;

static Stat *stat_of(const char *name, char type, BOOL create)
{
	for (int i = 0; i < nstats; i++)
		if (stats[i].type == type && strcmp(stats[i].name, name) == 0) return &stats[i];
	if (!create || nstats == 512) return NULL;
	Stat *s = &stats[nstats++];
	s->type = type; s->v = 0;
	snprintf(s->name, sizeof s->name, "%s", name);
	return s;
}

static BOOL save_stats(void)
{
	char b[1024];
	FILE *f = fopen(fpath(b, "stats.txt"), "w");
	if (!f) return 0;
	for (int i = 0; i < nstats; i++) fprintf(f, "%c %.17g %s\n", stats[i].type, stats[i].v, stats[i].name);
	return fclose(f) == 0;
}

/* ---- leaderboards: the local user's best (lowest) score per board ---- */
typedef struct { BOOL has; int score, info; char name[128]; } Board;
static Board boards[512];
static int nboards, cur_board = -1, nentries;
static Board entry;

static void save_boards(void)
{
	char b[1024];
	FILE *f = fopen(fpath(b, "leaderboards.txt"), "w");
	if (!f) return;
	for (int i = 0; i < nboards; i++) fprintf(f, "%d %d %d %s\n", boards[i].has, boards[i].score, boards[i].info, boards[i].name);
	fclose(f);
}

/* ---- workshop: published files, whose contents are copied to ugc/<handle> ---- */
typedef struct { u64 id, file, preview; uint32_t created, updated; char name[256], pname[256]; } Pub;
static Pub pubs[512];
static int npubs;

static void save_pubs(void)
{
	char b[1024];
	FILE *f = fopen(fpath(b, "workshop.txt"), "w");
	if (!f) return;
	for (int i = 0; i < npubs; i++)
	{
		Pub *p = &pubs[i];
		fprintf(f, "%llu %llu %llu %u %u %s\t%s\n", (unsigned long long)p->id, (unsigned long long)p->file,
			(unsigned long long)p->preview, p->created, p->updated, p->name, p->pname);
	}
	fclose(f);
}

static Pub *pub_of(u64 id)
{
	for (int i = 0; i < npubs; i++) if (pubs[i].id == id) return &pubs[i];
	return NULL;
}

/* Copies remote/<name> to ugc/<new handle>; 0 if there is no such file. */
static u64 snapshot(const char *name)
{
	char b[1024];
	int size;
	unsigned char *data = name && *name ? slurp(fpath(b, "remote/%s", name), &size) : NULL;
	if (!data) return 0;
	u64 handle = next_id++;
	BOOL ok = spit(fpath(b, "ugc/%llu", (unsigned long long)handle), data, size);
	free(data);
	return ok ? handle : 0;
}

/* ---- lobbies ---- */
typedef struct { u64 member; char key[64], val[256]; } KV;
typedef struct { u64 id, owner; int max, nmem, nkv; u64 mem[16]; KV kv[64]; } Lobby;
static Lobby lobbies[16];
static int nlobbies, nlisted;
static u64 listed[16], next_lobby = 1;

static Lobby *lobby_of(u64 id)
{
	for (int i = 0; i < nlobbies; i++) if (lobbies[i].id == id) return &lobbies[i];
	return NULL;
}

static KV *kv_of(Lobby *l, u64 member, const char *key, BOOL create)
{
	for (int i = 0; i < l->nkv; i++)
		if (l->kv[i].member == member && strcmp(l->kv[i].key, key) == 0) return &l->kv[i];
	if (!create || l->nkv == 64) return NULL;
	KV *kv = &l->kv[l->nkv++];
	kv->member = member; kv->val[0] = 0;
	snprintf(kv->key, sizeof kv->key, "%s", key);
	return kv;
}

/* Lobby data is kept as the data of member 0; its update callback names the lobby itself as the member. */
static BOOL set_kv(u64 lobby, u64 member, const char *key, const char *val)
{
	Lobby *l = lobby_of(lobby);
	KV *kv = l ? kv_of(l, member, key, 1) : NULL;
	if (!kv) return 0;
	if (strcmp(kv->val, val) != 0)
	{
		snprintf(kv->val, sizeof kv->val, "%s", val);
		queue(CB_LOBBY, NULL, 1, lobby)->b = member ? member : lobby;
	}
	return 1;
}

/* ---- steam_api ---- */
BOOL SteamAPI_RestartAppIfNecessary(uint32_t appId) { return 0; }

BOOL SteamAPI_Init(void)
{
	const char *env = getenv("STEAM_STANDIN_DIR"), *home = getenv("HOME");
	if (env && *env) snprintf(dir, sizeof dir, "%s", env);
	else snprintf(dir, sizeof dir, "%s/.local/share/steam-standin", home ? home : ".");
	char b[1024], line[1200];
	mkdirs(fpath(b, "remote"));
	mkdirs(fpath(b, "ugc"));
	FILE *f;
	Stat s;
	nstats = nboards = npubs = 0;
	if ((f = fopen(fpath(b, "stats.txt"), "r")))
	{
		while (fscanf(f, " %c %lf %127[^\n]", &s.type, &s.v, s.name) == 3) stat_of(s.name, s.type, 1)->v = s.v;
		fclose(f);
	}
	if ((f = fopen(fpath(b, "leaderboards.txt"), "r")))
	{
		Board *d = boards;
		while (nboards < 512 && fscanf(f, "%d %d %d %127[^\n]", &d->has, &d->score, &d->info, d->name) == 4) d = &boards[++nboards];
		fclose(f);
	}
	if ((f = fopen(fpath(b, "workshop.txt"), "r")))
	{
		unsigned long long id, file, preview;
		int n;
		while (npubs < 512 && fgets(line, sizeof line, f))
		{
			Pub *p = &pubs[npubs];
			if (sscanf(line, "%llu %llu %llu %u %u %n", &id, &file, &preview, &p->created, &p->updated, &n) < 5) continue;
			line[strcspn(line, "\n")] = 0;
			char *tab = strchr(line + n, '\t');
			if (tab) *tab++ = 0;
			snprintf(p->name, sizeof p->name, "%.255s", line + n);
			snprintf(p->pname, sizeof p->pname, "%.255s", tab ? tab : "");
			p->id = id; p->file = file; p->preview = preview;
			if (next_id <= id) next_id = id + 1;
			if (next_id <= file) next_id = file + 1;
			if (next_id <= preview) next_id = preview + 1;
			npubs++;
		}
		fclose(f);
	}
	return 1;
}

void SteamAPI_Shutdown(void)
{
	while (head) { Cb *c = head; head = c->next; free(c); }
	tail = NULL;
	free_pkts(&sent);
	free_pkts(&inbox);
	nlobbies = nlisted = 0;
	cur_board = -1;
	nentries = 0;
}

void SteamAPI_RunCallbacks(void)
{
	Pkt **end = &inbox;
	while (*end) end = &(*end)->next;
	*end = sent;
	sent = NULL;
	Cb *c = head;
	head = tail = NULL;
	while (c)
	{
		Cb *next = c->next;
		if (c->kind == CB_LOBBY) c->fn = (void *)lobby_cb;
		if (c->fn)
		{
			switch (c->kind)
			{
			case CB_BOOL: ((void (*)(BOOL))c->fn)(c->ok); break;
			case CB_ID: ((void (*)(BOOL, u64))c->fn)(c->ok, c->a); break;
			case CB_ENUM: ((void (*)(BOOL, int, int, u64 *))c->fn)(c->ok, c->n, c->m, c->ids); break;
			case CB_DETAILS:
				((void (*)(BOOL, u64, u64, u64, const char *, uint32_t, uint32_t, int))c->fn)(c->ok, c->a, c->b, c->c, c->s, c->t1, c->t2, c->n);
				break;
			case CB_DOWNLOAD: ((void (*)(BOOL, u64, const char *, int))c->fn)(c->ok, c->a, c->s, c->n); break;
			case CB_LOBBY: ((LobbyUpdateFn)c->fn)(c->ok, c->a, c->b); break;
			}
		}
		free(c);
		c = next;
	}
}

/* ---- SteamWrapper: identity ---- */
u64 SteamWrapper_GetSteamId(void) { return LOCAL_ID; }
const char *SteamWrapper_GetSteamUserName(void) { return LOCAL_NAME; }
const char *Steam_GetUserName(u64 userId) { return userId == LOCAL_ID ? LOCAL_NAME : ""; }
BOOL Steam_SetOverlayNotificationPosition(int position) { return 1; }
BOOL Steam_ActivateGameOverlayToWebPage(const char *url) { return 0; } /* there is no overlay to show it in */

/* ---- SteamWrapper: stats and achievements (unlocking stores at once, StoreStats stores the stats) ---- */
BOOL Steam_InitStatsAndAchievements(void (*received)(BOOL))
{
	queue(CB_BOOL, (void *)received, 1, 0);
	return 1;
}

void Steam_ShutDownStatsAndAchivements(void) {}

int Steam_GetUserStatInt(const char *name)
{
	Stat *s = stat_of(name, 'i', 0);
	return s ? (int)s->v : 0;
}

float Steam_GetUserStatFloat(const char *name)
{
	Stat *s = stat_of(name, 'f', 0);
	return s ? (float)s->v : 0;
}

BOOL Steam_SetUserStatInt(const char *name, int val)
{
	Stat *s = stat_of(name, 'i', 1);
	return s ? (s->v = val, 1) : 0;
}

BOOL Steam_SetUserStatFloat(const char *name, float val)
{
	Stat *s = stat_of(name, 'f', 1);
	return s ? (s->v = val, 1) : 0;
}

BOOL Steam_StoreStats(void (*statsStored)(BOOL), void (*achievementStored)(BOOL))
{
	BOOL ok = save_stats();
	queue(CB_BOOL, (void *)statsStored, ok, 0);
	queue(CB_BOOL, (void *)achievementStored, ok, 0);
	return 1;
}

BOOL Steam_GetAchievement(const char *name, BOOL *unlocked)
{
	Stat *s = stat_of(name, 'a', 0);
	*unlocked = s && s->v != 0;
	return 1;
}

static BOOL set_achievement(const char *name, int val)
{
	Stat *s = stat_of(name, 'a', 1);
	return s && (s->v = val, save_stats());
}

BOOL Steam_UnlockAchievement(const char *name) { return set_achievement(name, 1); }
BOOL Steam_ClearAchievement(const char *name) { return set_achievement(name, 0); }

/* ---- SteamWrapper: remote storage and workshop ---- */
static unsigned char *read_buf;
static int read_size;

BOOL Steam_InitCloudStorage(void) { return 1; }

void Steam_CloseFileRead(void)
{
	free(read_buf);
	read_buf = NULL;
	read_size = 0;
}

void Steam_ShutDownCloudStorage(void) { Steam_CloseFileRead(); }

BOOL Steam_OpenFileRead(const char *filename)
{
	char b[1024];
	Steam_CloseFileRead();
	read_buf = slurp(fpath(b, "remote/%s", filename), &read_size);
	return read_buf != NULL;
}

const unsigned char *Steam_ReadFile(int *bytesRead)
{
	*bytesRead = read_size;
	return read_buf;
}

BOOL Steam_WriteFile(const char *filename, const unsigned char *buffer, int size)
{
	char b[1024];
	return spit(fpath(b, "remote/%s", filename), buffer, size);
}

BOOL Steam_IsCloudEnabledForAccount(void) { return 1; }
BOOL Steam_IsCloudEnabledForApp(void) { return 1; }

static BOOL publish(Pub *p, const char *filename, const char *previewFile)
{
	u64 file = snapshot(filename);
	if (!file) return 0;
	p->file = file;
	p->preview = snapshot(previewFile);
	p->updated = (uint32_t)time(NULL);
	snprintf(p->name, sizeof p->name, "%s", filename);
	snprintf(p->pname, sizeof p->pname, "%s", previewFile ? previewFile : "");
	return 1;
}

BOOL Steam_PublishWorkshopFile(uint32_t appId, const char *filename, const char *previewFile, const char *title,
	const char *description, const char **tags, int numTags, void (*published)(BOOL, u64))
{
	Pub *p = npubs < 512 ? &pubs[npubs] : NULL;
	BOOL ok = p && publish(p, filename, previewFile);
	if (ok)
	{
		p->id = next_id++;
		p->created = p->updated;
		npubs++;
		save_pubs();
	}
	queue(CB_ID, (void *)published, ok, ok ? p->id : 0);
	return 1;
}

BOOL Steam_UpdatePublishedWorkshopFile(u64 fileId, const char *filename, const char *previewFile, const char *title,
	const char *description, const char **tags, int numTags, void (*updated)(BOOL, u64))
{
	Pub *p = pub_of(fileId);
	BOOL ok = p && publish(p, filename, previewFile);
	if (ok) save_pubs();
	queue(CB_ID, (void *)updated, ok, fileId);
	return 1;
}

/* The local user is subscribed to every published file. */
BOOL Steam_GetUserSubscribedFiles(uint32_t startIndex, void (*enumerated)(BOOL, int, int, u64 *))
{
	Cb *c = queue(CB_ENUM, (void *)enumerated, 1, 0);
	for (int i = startIndex; i < npubs && c->n < PAGE; i++) c->ids[c->n++] = pubs[i].id;
	c->m = npubs;
	return 1;
}

BOOL Steam_GetPublishedFileDetails(u64 fileId, void *detailsFn)
{
	char b[1024];
	Pub *p = pub_of(fileId);
	Cb *c = queue(CB_DETAILS, detailsFn, p != NULL, fileId);
	if (p)
	{
		c->b = p->file; c->c = p->preview; c->t1 = p->created; c->t2 = p->updated;
		c->n = file_size(fpath(b, "ugc/%llu", (unsigned long long)p->file));
		snprintf(c->s, sizeof c->s, "%s", p->name);
	}
	return 1;
}

BOOL Steam_DownloadUGCFile(u64 ugcFileId, void (*downloaded)(BOOL, u64, const char *, int))
{
	char b[1024];
	Cb *c = queue(CB_DOWNLOAD, (void *)downloaded, 0, ugcFileId);
	for (int i = 0; i < npubs; i++)
	{
		const char *name = pubs[i].file == ugcFileId ? pubs[i].name : pubs[i].preview == ugcFileId ? pubs[i].pname : NULL;
		if (name && ugcFileId) snprintf(c->s, sizeof c->s, "%s", name);
	}
	c->n = file_size(fpath(b, "ugc/%llu", (unsigned long long)ugcFileId));
	c->ok = c->s[0] && c->n >= 0;
	return 1;
}

int Steam_ReadDownloadedUGCFile(u64 ugcFileId, int size, unsigned char *fileContents)
{
	char b[1024];
	FILE *f = fopen(fpath(b, "ugc/%llu", (unsigned long long)ugcFileId), "rb");
	if (!f) return 0;
	int n = (int)fread(fileContents, 1, size, f);
	fclose(f);
	return n;
}

/* ---- SteamWrapper: leaderboards ---- */
static int max_entries;

BOOL Steam_InitLeaderboards(int numEntries)
{
	max_entries = numEntries;
	return 1;
}

void Steam_ShutDownLeaderboards(void) { cur_board = -1; nentries = 0; }

BOOL Steam_FindLeaderboard(const char *name, void (*found)(BOOL))
{
	for (cur_board = 0; cur_board < nboards && strcmp(boards[cur_board].name, name) != 0; cur_board++);
	if (cur_board == nboards)
	{
		if (nboards == 512) return (cur_board = -1), 0;
		memset(&boards[nboards], 0, sizeof boards[0]);
		snprintf(boards[nboards++].name, sizeof boards[0].name, "%s", name);
		save_boards();
	}
	queue(CB_BOOL, (void *)found, 1, 0);
	return 1;
}

BOOL Steam_UploadLeaderboardScoreWithInfo(int score, int extraInfo, void (*uploaded)(BOOL))
{
	if (cur_board < 0) return 0;
	Board *d = &boards[cur_board];
	if (!d->has || score < d->score)
	{
		d->has = 1; d->score = score; d->info = extraInfo;
		save_boards();
	}
	queue(CB_BOOL, (void *)uploaded, 1, 0);
	return 1;
}

/* Around the user and among friends alike, the only entry there can be is the local user's. */
BOOL Steam_DownloadScoresAroundUser(void (*downloaded)(BOOL))
{
	if (cur_board < 0) return 0;
	entry = boards[cur_board];
	nentries = entry.has && max_entries > 0;
	queue(CB_BOOL, (void *)downloaded, 1, 0);
	return 1;
}

BOOL Steam_DownloadFriendsScores(void (*downloaded)(BOOL)) { return Steam_DownloadScoresAroundUser(downloaded); }

int Steam_GetLeaderboardNumEntries(void) { return nentries; }

BOOL Steam_GetLeaderboardEntryWithInfo(int index, char *name, int *position, int *score, int *extraInfo)
{
	if (index < 0 || index >= nentries) return 0;
	snprintf(name, 128, "%s", LOCAL_NAME);
	*position = 1;
	*score = entry.score;
	*extraInfo = entry.info;
	return 1;
}

/* ---- SteamWrapper: matchmaking and P2P ---- */
BOOL Steam_InitMatchmakingAndOnline(void) { return 1; }
void Steam_ShutDownMatchmakingAndOnline(void) { lobby_cb = NULL; }
void Steam_SetLobbyUpdateCallback(LobbyUpdateFn fn) { lobby_cb = fn; }

/* Lists every lobby with a free slot. */
BOOL Steam_RequestListLobbies(void (*listed_fn)(BOOL))
{
	nlisted = 0;
	for (int i = 0; i < nlobbies; i++)
		if (lobbies[i].nmem < lobbies[i].max) listed[nlisted++] = lobbies[i].id;
	queue(CB_BOOL, (void *)listed_fn, 1, 0);
	return 1;
}

int Steam_GetNumLobbies(void) { return nlisted; }
u64 Steam_GetLobbyIdByIndex(int index) { return index >= 0 && index < nlisted ? listed[index] : 0; }

BOOL Steam_CreateLobby(int maxMembers, void (*created)(BOOL, u64))
{
	Lobby *l = nlobbies < 16 && maxMembers > 0 ? &lobbies[nlobbies++] : NULL;
	if (l)
	{
		memset(l, 0, sizeof *l);
		l->id = 0x0186000000000000ULL | next_lobby++;
		l->owner = l->mem[l->nmem++] = LOCAL_ID;
		l->max = maxMembers < 16 ? maxMembers : 16;
	}
	queue(CB_ID, (void *)created, l != NULL, l ? l->id : 0);
	if (l) queue(CB_LOBBY, NULL, 1, l->id)->b = LOCAL_ID;
	return 1;
}

BOOL Steam_JoinLobby(u64 lobbyId, void (*entered)(BOOL, u64))
{
	Lobby *l = lobby_of(lobbyId);
	int i = 0;
	while (l && i < l->nmem && l->mem[i] != LOCAL_ID) i++;
	BOOL ok = l && (i < l->nmem || l->nmem < l->max);
	BOOL joined = ok && i == l->nmem;
	if (joined) l->mem[l->nmem++] = LOCAL_ID;
	queue(CB_ID, (void *)entered, ok, lobbyId);
	if (joined) queue(CB_LOBBY, NULL, 1, lobbyId)->b = LOCAL_ID;
	return 1;
}

/* A lobby goes away with its last member; else the next member becomes the owner. */
void Steam_LeaveLobby(u64 lobbyId)
{
	Lobby *l = lobby_of(lobbyId);
	int i = 0;
	while (l && i < l->nmem && l->mem[i] != LOCAL_ID) i++;
	if (!l || i == l->nmem) return;
	memmove(&l->mem[i], &l->mem[i + 1], (--l->nmem - i) * sizeof(u64));
	for (int k = l->nkv - 1; k >= 0; k--)
		if (l->kv[k].member == LOCAL_ID) l->kv[k] = l->kv[--l->nkv];
	if (l->nmem == 0) *l = lobbies[--nlobbies];
	else if (l->owner == LOCAL_ID) l->owner = l->mem[0];
	queue(CB_LOBBY, NULL, 1, lobbyId)->b = LOCAL_ID;
}

int Steam_GetNumLobbyMembers(u64 lobbyId)
{
	Lobby *l = lobby_of(lobbyId);
	return l ? l->nmem : 0;
}

u64 Steam_GetLobbyMemberByIndex(u64 lobbyId, int index)
{
	Lobby *l = lobby_of(lobbyId);
	return l && index >= 0 && index < l->nmem ? l->mem[index] : 0;
}

u64 Steam_GetLobbyOwner(u64 lobbyId)
{
	Lobby *l = lobby_of(lobbyId);
	return l ? l->owner : 0;
}

const char *Steam_GetLobbyMemberData(u64 lobbyId, u64 memberId, const char *key)
{
	Lobby *l = lobby_of(lobbyId);
	KV *kv = l ? kv_of(l, memberId, key, 0) : NULL;
	return kv ? kv->val : "";
}

const char *Steam_GetLobbyData(u64 lobbyId, const char *key) { return Steam_GetLobbyMemberData(lobbyId, 0, key); }

BOOL Steam_SetLobbyData(u64 lobbyId, const char *key, const char *val)
{
	return Steam_GetLobbyOwner(lobbyId) == LOCAL_ID && set_kv(lobbyId, 0, key, val);
}

BOOL Steam_SetLobbyDataForLocalUser(u64 lobbyId, const char *key, const char *val) { return set_kv(lobbyId, LOCAL_ID, key, val); }

BOOL Steam_SendP2PPacket(u64 steamIdRemote, const unsigned char *packet, uint32_t packetSize, BOOL useReliable)
{
	if (steamIdRemote != LOCAL_ID) return 0;
	Pkt *p = malloc(sizeof *p + packetSize), **end = &sent;
	p->from = LOCAL_ID; p->size = packetSize; p->next = NULL;
	memcpy(p->data, packet, packetSize);
	while (*end) end = &(*end)->next;
	*end = p;
	return 1;
}

BOOL Steam_IsP2PPacketAvailable(uint32_t *packetSize)
{
	if (inbox) *packetSize = inbox->size;
	return inbox != NULL;
}

BOOL Steam_ReadP2PPacket(unsigned char *buffer, uint32_t bufferSize, uint32_t *messageSize, u64 *remoteSteamId)
{
	Pkt *p = inbox;
	if (!p) return 0;
	memcpy(buffer, p->data, p->size < bufferSize ? p->size : bufferSize);
	*messageSize = p->size;
	*remoteSteamId = p->from;
	inbox = p->next;
	free(p);
	return 1;
}
