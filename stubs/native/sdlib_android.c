/*
 * Stand-in for the sound middleware "sdlib_android" (SoundUtil, SoundMng): plays nothing. Banks
 * and sounds get ids (0 is never handed out: it means "invalid"); a sound keeps its started and
 * paused flags, volume, pitch and panning, and exists from CreateSound until it is stopped or its
 * bank is removed. No sound ends by itself, since none is played; no bank loops.
 */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
	int bank;		/* 0: no such sound (never made, stopped, or bank removed) */
	int started;
	int paused;
	float volume;
	float pitch;
	float panning;
} Sound;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int next_bank = 1;
static int *banks;		/* live bank ids */
static int bank_count, bank_cap;
static Sound *sounds;	/* sounds[id - 1] */
static int sound_count, sound_cap;

static Sound *find_sound(int id)
{
	if (id <= 0 || id > sound_count || sounds[id - 1].bank == 0) {
		return NULL;
	}
	return &sounds[id - 1];
}

static int find_bank(int id)
{
	int i;
	for (i = 0; i < bank_count; ++i) {
		if (banks[i] == id) return i;
	}
	return -1;
}

static int add_bank(void)
{
	int id;
	if (bank_count == bank_cap) {
		int cap = bank_cap ? bank_cap * 2 : 64;
		int *p = (int *)realloc(banks, sizeof(int) * (size_t)cap);
		if (p == NULL) return 0;
		banks = p;
		bank_cap = cap;
	}
	id = next_bank++;
	banks[bank_count++] = id;
	return id;
}

int SdSoundSystem_Create(const char *config)
{
	(void)config;
	return 0;
}

void SdSoundSystem_Release(void)
{
	pthread_mutex_lock(&lock);
	free(banks);
	free(sounds);
	banks = NULL;
	sounds = NULL;
	bank_count = bank_cap = sound_count = sound_cap = 0;
	pthread_mutex_unlock(&lock);
}

int SdSoundSystem_Suspend(void) { return 0; }
int SdSoundSystem_Resume(void) { return 0; }
void SdSoundSystem_StartTimerMSEC(int intervalTimeMSec, int priority) { (void)intervalTimeMSec; (void)priority; }
void SdSoundSystem_StartTimerVSYNC(int intervalTimeMSec, int priority) { (void)intervalTimeMSec; (void)priority; }
int SdSoundSystem_SetAssetManagerFromJava(void *assetMgr) { (void)assetMgr; return 0; }

/* A bank from data in memory (the caller keeps the buffer until RemoveData). */
int SdSoundSystem_AddData(void *akbFilePath)
{
	int id;
	if (akbFilePath == NULL) return 0;
	pthread_mutex_lock(&lock);
	id = add_bank();
	pthread_mutex_unlock(&lock);
	return id;
}

int SdSoundSystem_AddStreamDataFromPath(const char *scdpath)
{
	int id;
	if (scdpath == NULL) return 0;
	pthread_mutex_lock(&lock);
	id = add_bank();
	pthread_mutex_unlock(&lock);
	return id;
}

int SdSoundSystem_AddStreamDataFromFile(const char *scdPath)
{
	return SdSoundSystem_AddStreamDataFromPath(scdPath);
}

int SdSoundSystem_RemoveData(int bankID)
{
	int i, at;
	pthread_mutex_lock(&lock);
	at = find_bank(bankID);
	if (at < 0) {
		pthread_mutex_unlock(&lock);
		return -1;
	}
	banks[at] = banks[--bank_count];
	for (i = 0; i < sound_count; ++i) {
		if (sounds[i].bank == bankID) sounds[i].bank = 0;
	}
	pthread_mutex_unlock(&lock);
	return 0;
}

int SdSoundSystem_CreateSound(int bankID, int soundIndex)
{
	Sound *s;
	(void)soundIndex;
	pthread_mutex_lock(&lock);
	if (find_bank(bankID) < 0) {
		pthread_mutex_unlock(&lock);
		return 0;
	}
	if (sound_count == sound_cap) {
		int cap = sound_cap ? sound_cap * 2 : 256;
		Sound *p = (Sound *)realloc(sounds, sizeof(Sound) * (size_t)cap);
		if (p == NULL) {
			pthread_mutex_unlock(&lock);
			return 0;
		}
		sounds = p;
		sound_cap = cap;
	}
	s = &sounds[sound_count++];
	memset(s, 0, sizeof(*s));
	s->bank = bankID;
	s->volume = 1.0f;
	s->pitch = 1.0f;
	pthread_mutex_unlock(&lock);
	return sound_count;
}

int SdSoundSystem_SoundCtrl_Start(int soundID, int transTimeMSec)
{
	Sound *s;
	int ret = -1;
	(void)transTimeMSec;
	pthread_mutex_lock(&lock);
	s = find_sound(soundID);
	if (s != NULL) {
		s->started = 1;
		ret = 0;
	}
	pthread_mutex_unlock(&lock);
	return ret;
}

void SdSoundSystem_SoundCtrl_Stop(int soundID, int transTimeMSec)
{
	Sound *s;
	(void)transTimeMSec;
	pthread_mutex_lock(&lock);
	s = find_sound(soundID);
	if (s != NULL) s->bank = 0;
	pthread_mutex_unlock(&lock);
}

int SdSoundSystem_SoundCtrl_IsExist(int soundID)
{
	int ret;
	pthread_mutex_lock(&lock);
	ret = (find_sound(soundID) != NULL);
	pthread_mutex_unlock(&lock);
	return ret;
}

void SdSoundSystem_SoundCtrl_SetPause(int soundID, int pauseOn, int transTimeMSec)
{
	Sound *s;
	(void)transTimeMSec;
	pthread_mutex_lock(&lock);
	s = find_sound(soundID);
	if (s != NULL) s->paused = (pauseOn != 0);
	pthread_mutex_unlock(&lock);
}

int SdSoundSystem_SoundCtrl_IsPaused(int soundID)
{
	Sound *s;
	int ret = 0;
	pthread_mutex_lock(&lock);
	s = find_sound(soundID);
	if (s != NULL) ret = s->paused;
	pthread_mutex_unlock(&lock);
	return ret;
}

void SdSoundSystem_SoundCtrl_SetVolume(int soundID, float volume, int transTimeMSec)
{
	Sound *s;
	(void)transTimeMSec;
	pthread_mutex_lock(&lock);
	s = find_sound(soundID);
	if (s != NULL) s->volume = volume;
	pthread_mutex_unlock(&lock);
}

float SdSoundSystem_SoundCtrl_GetVolume(int soundID)
{
	Sound *s;
	float ret = 0.0f;
	pthread_mutex_lock(&lock);
	s = find_sound(soundID);
	if (s != NULL) ret = s->volume;
	pthread_mutex_unlock(&lock);
	return ret;
}

void SdSoundSystem_SoundCtrl_SetPitch(int soundID, float pitch, int transTimeMSec)
{
	Sound *s;
	(void)transTimeMSec;
	pthread_mutex_lock(&lock);
	s = find_sound(soundID);
	if (s != NULL) s->pitch = pitch;
	pthread_mutex_unlock(&lock);
}

void SdSoundSystem_SoundCtrl_SetPanning(int soundID, float panning, int transTimeMSec)
{
	Sound *s;
	(void)transTimeMSec;
	pthread_mutex_lock(&lock);
	s = find_sound(soundID);
	if (s != NULL) s->panning = panning;
	pthread_mutex_unlock(&lock);
}

int SdSoundSystem_BankCtrl_IsLoop(int bankID, int soundID)
{
	(void)bankID;
	(void)soundID;
	return 0;
}
